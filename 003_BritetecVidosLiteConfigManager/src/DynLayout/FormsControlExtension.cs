/*
 * Extension helpers for WinForms layout code: one lazily enumerates a control's direct children,
 * the other reads a group box's "section" attribute, returning an empty string when anything is
 * missing.
 */
using System.Collections.Generic;
using System.Windows.Forms;

#nullable enable

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public static class FormsControlExtension
    {
        /// <summary>
        /// Only direct children are yielded, not nested descendants.
        /// </summary>
        public static IEnumerable<Control> GetChildControls(this Control target)
        {
            foreach (Control c in target.Controls)
            {
                yield return c;
            }
        }

        public static string Section(this FormsDynGroupBox groupBox)
        {
            var section = string.Empty;

            if (groupBox != null && groupBox.Info.ConfigXmlNode != null && groupBox.Info.ConfigXmlNode.Attributes != null)
            {
              // A failed lookup still overwrites the out argument, so it is reset to empty.
              if (!groupBox.Info.ConfigXmlNode.Attributes.TryGetValue("section", out section))
              {
                section = string.Empty;
              }
            }
            return section;
        }
    }
}
