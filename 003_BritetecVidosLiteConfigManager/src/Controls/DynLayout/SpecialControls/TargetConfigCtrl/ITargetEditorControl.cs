/*
 * The host passes in LUN items and a parent control through the setters, then listens on two
 * events for apply and remove/add clicks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;


namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TargetConfigCtrl
{
    public interface ITargetEditorControl
    {
        event EventHandler ApplyChanges;
        event EventHandler ClickRemoveAdd;

        void SetLuns(List<LunItem> items);
        void SetParent(IDynControl parent);
        bool Enabled { get; set; }
        string GuiValue { get; }
    }
}
