/*
 * Windows Forms host for the system configuration view. It builds a Panel holding a
 * FormsDynTabControl, shows or hides the panel as the view is activated, and passes the
 * save-button state to the main window. The constructor loads the Preferences XML collection and
 * then builds the layout for ConfigViewElementName. Configuration-created callbacks are moved onto
 * the panel's UI thread before the base handler rebuilds the layout.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.SystemConfig;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Resources.SystemConfig
{
  public class FormsSystemConfigView : LogicSystemConfigView, IFormsConfigView
  {
    private Panel Panel;

    public Panel FormsControl => Panel;
    public override bool ActiveView
    {
      get
      {
        return base.ActiveView;
      }
      // The setter writes m_activeView directly instead of calling the base setter. It then either
      // shows the panel and restores the save button from m_saveEnabled, or hides the panel.
      set
      {
        m_activeView = value;
        if (value)
        {
          FormsControl.Show();
          GlobalState.Instance.MainWindow.SetSaveButtonState(m_saveEnabled);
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
      // The main window may not exist yet, but the base state is updated either way.
      if (GlobalState.Instance.MainWindow != null)
        GlobalState.Instance.MainWindow.SetSaveButtonState(enabled);
    }

    protected override void CreateDynTabControl()
    {
      Panel = new Panel();
      this.Panel.SuspendLayout();
      this.Panel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.Panel.AutoScroll = false;
      this.Panel.ForeColor = System.Drawing.SystemColors.ControlText;
      this.Panel.Padding = new System.Windows.Forms.Padding(WinUtil.REM_0_75, WinUtil.REM_0_75, WinUtil.REM_0_75, 0);
      this.Panel.Margin = new System.Windows.Forms.Padding(0);
      this.Panel.Name = "FormsSystemConfigView";
      this.Panel.Size = new System.Drawing.Size(800, 712);
      this.Panel.TabIndex = 1;
      this.Panel.BackColor = ColorScheme.TabPageBackgroundColor;
      // Tag points back at this view, so code holding only the panel can reach it.
      this.Panel.Tag = this;
      this.Panel.ResumeLayout(false);
      // The tab control fills the panel and becomes m_dynTabControl, which the layout methods in
      // the base class write to.
      FormsDynTabControl ctrl = new FormsDynTabControl(m_resourceView, this);
      ctrl.FormsControl.Dock = DockStyle.Fill;
      m_dynTabControl = ctrl;
      Panel.Controls.Add(ctrl.FormsControl);
    }
    public FormsSystemConfigView(ResourceView resourceView)
      : base(resourceView)
    {
      LoadXmlFiles(CollectionType.Preferences, false);
      InitDynLayout(ConfigViewElementName);
    }
    protected override void OnConfigCreated(bool isReload)
    {
      // Runs only while the view is active. Off the UI thread, the base handler is queued with
      // BeginInvoke, which needs a window handle. If the panel has no handle yet, a one-shot
      // HandleCreated handler removes itself and queues the call once the handle exists.
      if (ActiveView)
      {
        if (FormsControl.InvokeRequired)
        {
          if (!FormsControl.IsHandleCreated)
          {
            EventHandler handleCreated = null;
            handleCreated = (sender, e) =>
            {
              FormsControl.HandleCreated -= handleCreated;
              FormsControl.BeginInvoke(new Action(() => base.OnConfigCreated(isReload)));
            };
            FormsControl.HandleCreated += handleCreated;
          }
          else
          {
            FormsControl.BeginInvoke(new Action(() => base.OnConfigCreated(isReload)));
          }
        }
        else
        {
          base.OnConfigCreated(isReload);
        }
      }
    }
    public void Highlight(HighlightMode mode, IEnumerable<string> controls = null)
    {
    }
  }
}
