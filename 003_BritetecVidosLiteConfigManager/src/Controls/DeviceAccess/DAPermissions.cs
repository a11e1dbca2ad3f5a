/*
 * User control whose constructor does nothing but call InitializeComponent.
 */
using System.Windows.Forms;


namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
    public partial class DAPermissions : UserControl
    {
        public DAPermissions()
        {
            InitializeComponent();
        }
    }
}
