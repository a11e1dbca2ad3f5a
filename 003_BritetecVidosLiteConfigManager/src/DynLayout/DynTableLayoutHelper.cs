/*
 * Places dynamic controls into table cells using attributes from each control's configuration
 * node. The one-argument AttachControl reads the location attribute and passes it to the
 * two-argument overload. That overload reads optional spans, resolves the target table by an id
 * relative to the control's parent, and adds the control at the parsed column and row. Swap
 * separately replaces one control in a TableLayoutPanel with another at the same cell and span.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Helper for attaching dynamic controls to Table/TableLayoutPanel parents.
    ///
    /// Sample Configuration Xml:
    /// <code>
    /// &lt;main&gt;
    ///                 &lt;dyntableform id="ttt" caption="GUI-Controls" subId="false"&gt;
    ///                   &lt;dyntable id="BodyContainer"&gt;
    ///                     &lt;dyntext id="devType" tlplocation="99:tableLoc"/&gt;
    ///                     &lt;dyncombo id="combo1" tlplocation="tableLoc:0;99"/&gt;
    ///                     &lt;dyntable id="tableLoc" cols="3" tlprow="0" tlpcol="1"&gt;
    ///                       &lt;dyncombo id="TableCombo1"/&gt;
    ///                       &lt;dyncombo id="TableCombo0" tlpcol="2"/&gt;
    ///                       &lt;dyncombo id="TableCombo2" tlpcol="0" rowspan="2"/&gt;
    ///  
    /// </code>
    /// </summary>
    public class DynTableLayoutHelper
    {
        /// <summary>
        /// Attribute names looked up in the control's configuration node. The tlplocation value is
        /// parsed by DynLayoutTools.TLP into a table id, column and row.
        /// </summary>
        public const string TLP = "tlplocation";
        public const string TLP_rowNames = "rowNames";
        public const string TLP_ROW = "tlprow";
        public const string TLP_COL = "tlpcol";
        public const string ColumnSpan = "colspan";
        public const string RowSpan = "rowspan";


        /// <summary>
        /// Returns true only when the target resolves to an ITable and the control was added. An
        /// unparsed id or a non-table target gives false.
        /// </summary>
        public static bool AttachControl(IDynControl control, string tlps)
        {
            int colSpan = 1;
            int rowSpan = 1;
            string cxx = string.Empty;

            // int.TryParse leaves 0 in the out value when it fails, so a malformed span such as
            // colspan="x" is set back to 1. A missing or empty attribute keeps the initial 1.
            if (control.Info.ConfigXmlNode.Attributes.TryGetValue(ColumnSpan, out cxx) && !string.IsNullOrEmpty(cxx) && !int.TryParse(cxx, out colSpan))
            {
                colSpan = 1;
            }

            if (control.Info.ConfigXmlNode.Attributes.TryGetValue(RowSpan, out cxx) && !string.IsNullOrEmpty(cxx) && !int.TryParse(cxx, out rowSpan))
            {
                rowSpan = 1;
            }

            DynLayoutTools.TLP loc = new DynLayoutTools.TLP(tlps);

            if (loc.CID == null)
            {
                return false;
            }

            // The id is made absolute relative to the parent. The parent itself wins when its own
            // id equals that absolute id or ends with the given id, so a control can target the
            // table that directly contains it.
            var tableControl = control.Info.IDynParentControl.GetControlByCID(control.ParentControl.Info.ToAbsoluteCID(loc.CID));

            if ((control.ParentControl.Info.AbsoluteCID == control.ParentControl.Info.ToAbsoluteCID(loc.CID)) || control.ParentControl.Info.AbsoluteCID.EndsWith(loc.CID))
            {
                tableControl = control.ParentControl;
            }

            var table = tableControl as ITable;

            if (table != null)
            {
                table.AddControl(loc.Column, loc.Row, control, colSpan, rowSpan);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if control has attributes for adding to table and find the ITable parent control and add it.
        /// </summary>
        public static bool AttachControl(IDynControl control)
        {
            // Controls without a parent or a configuration node cannot be placed and are left
            // where they are.
            if (control == null || control.ParentControl == null || control.Info.ConfigXmlNode == null)
            {
                return false;
            }

            string tlps;
            if (!control.Info.ConfigXmlNode.Attributes.TryGetValue(TLP, out tlps) || String.IsNullOrEmpty(tlps))
            {
                return false;
            }

            return AttachControl(control, tlps);
        }

        public static void Swap(TableLayoutPanel table, Control control, Control cover, Control caller)
        {
            // Position and spans are read before removal because afterwards the control has no
            // cell. A column or row of -1 means the control was not in the table.
            var pos = table.GetPositionFromControl(control);
            if (pos.Column == -1 || pos.Row == -1) return;
            var colSpan = table.GetColumnSpan(control);
            var rowSpan = table.GetRowSpan(control);
            table.Controls.Remove(control);
            // When a top-docked control is replaced by the caller itself, the cover is undocked,
            // anchored top-left and given a width of 400 pixels.
            if ((control.Dock == DockStyle.Top) && (cover == caller))
            {
                cover.Dock = DockStyle.None;
                cover.Anchor = AnchorStyles.Left | AnchorStyles.Top;
                cover.Width = 400;
            }
            table.Controls.Add(cover, pos.Column, pos.Row);
            // Spans are set only when they differ from 1, the default for a newly added control.
            if (colSpan != 1)
            {
                table.SetColumnSpan(cover, colSpan);
            }
            if (rowSpan != 1)
            {
                table.SetRowSpan(cover, rowSpan);
            }
        }
    }
}
