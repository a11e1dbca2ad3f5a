/*
 * Declares an enum of named items inside an otherwise empty class that holds no state or behavior.
 */
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;

using DevComponents.Collections;
using DevComponents.Editors;
using DevComponents.DotNetBar;



namespace Britetec.VidosLite.ConfigManager.Collections
{
    public class BarItems
    {
        #region Types

        /// <summary>
        /// Members take default values counting from zero in declaration order, so separator is 0
        /// and network is 1; inserting or reordering a member shifts the value of every later one.
        /// </summary>
        public enum Item
        {
            separator,
            network,
            devices,
            system,
            reload,
            info,

            live_video,
            logging,
            device_allocation_editor,
            device_health_monitor,
            table_view,

            export,
            import,
            save,

            repository,

            expand_collapse_nodes,
        }

        #endregion Types
    }
}
