/*
 * Hosts the device settings pages in a Windows Forms panel that fills its parent, with the tab
 * control docked inside it. CreateDynTabControl builds the panel and the tab control and hands the
 * tab control to the base class; FormsControl stays null until that has run. The panel is shown or
 * hidden as the view becomes active or inactive, and only the active view passes its save state to
 * the main window. Building the pages is moved onto the panel's thread, and waits for the panel's
 * window handle when it doesn't exist yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// The device configuration view on a form: the settings pages of the selected devices in a
    /// tab control on a panel, shown while the view is active.
    /// </summary>
    public class FormsDeviceConfigView : DeviceConfigView, IFormsConfigView
    {
        private Panel m_panel;
        private FormsDynTabControl m_formsDynTabControl;

        public FormsDeviceConfigView(ResourceView resourceView)
            : base(resourceView)
        {
            // An inactive view freezes its pages; an active one lets them reload (e.g. after a device reset).
            resourceView.freeze += OnFreeze;
        }

        public Panel FormsControl => m_panel;

        public override bool ActiveView
        {
            get { return base.ActiveView; }
            set
            {
                // The field is written directly. On activation the main window's save button takes
                // the state this view last stored, because an inactive view never updates the
                // button.
                m_activeView = value;
                if (value)
                {
                    FormsControl.Show();
                    GlobalState.Instance.MainWindow?.SetSaveButtonState(m_saveEnabled);
                }
                else
                {
                    FormsControl.Hide();
                }
            }
        }

        public override void SaveButtonEnabled(bool enabled)
        {
            base.SaveButtonEnabled(enabled);
            // The base class keeps the state. Only an active view changes the main window's
            // button.
            if (m_activeView)
                GlobalState.Instance.MainWindow?.SetSaveButtonState(enabled);
        }

        protected override void CreateDynTabControl()
        {
            m_panel = new Panel();
            // Layout is suspended while the properties are set, then resumed without an immediate
            // layout pass.
            m_panel.SuspendLayout();
            m_panel.Dock = DockStyle.Fill;
            m_panel.Padding = new Padding(WinUtil.REM_0_75, WinUtil.REM_0_75, WinUtil.REM_0_75, 0);
            m_panel.Margin = new Padding(0);
            m_panel.Name = "FormsDeviceConfigView";
            m_panel.BackColor = ColorScheme.TabPageBackgroundColor;
            // Tag lets code that holds only the panel find this view.
            m_panel.Tag = this;
            m_panel.ResumeLayout(false);
            m_formsDynTabControl = new FormsDynTabControl(m_resourceView, this);
            m_formsDynTabControl.FormsControl.Dock = DockStyle.Fill;
            // The base class works through m_dynTabControl, so it must be set before the base
            // class uses it.
            m_dynTabControl = m_formsDynTabControl;
            m_panel.Controls.Add(m_formsDynTabControl.FormsControl);
        }

        protected override Control GetTabControl()
        {
            // Null until CreateDynTabControl has run.
            return m_formsDynTabControl?.FormsControl;
        }

        /// <summary>Builds the pages on the panel's thread, waiting for its handle if need be.</summary>
        protected override void OnConfigCreated(bool isReload)
        {
            if (!FormsControl.InvokeRequired)
            {
                base.OnConfigCreated(isReload);
            }
            else if (FormsControl.IsHandleCreated)
            {
                FormsControl.BeginInvoke(new Action(() => base.OnConfigCreated(isReload)));
            }
            else
            {
                // The handler is declared before it is assigned so that it can unsubscribe itself.
                // It runs only once, on the first handle creation, and then queues the build as
                // the branch above does, because BeginInvoke needs a handle.
                EventHandler handleCreated = null;
                handleCreated = (sender, e) =>
                {
                    FormsControl.HandleCreated -= handleCreated;
                    FormsControl.BeginInvoke(new Action(() => base.OnConfigCreated(isReload)));
                };
                FormsControl.HandleCreated += handleCreated;
            }
        }

        /// <summary>Marks the controls named by their CIDs on the open page.</summary>
        public void Highlight(HighlightMode mode, IEnumerable<string> controls = null)
        {
            // Only the controls list is filled; the two other name lists are empty. A null
            // controls argument becomes an empty array.
            Britetec.VidosLite.ConfigManager.Controls.Highlight.Set(mode, new string[0], new string[0],
                controls?.ToArray() ?? new string[0], null, GetTabControl(), FormsDynTabPage.ActivePage);
        }
    }
}
