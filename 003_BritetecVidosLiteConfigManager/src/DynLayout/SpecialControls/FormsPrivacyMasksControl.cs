/*
 * Shows one privacy-mask page per video input in a panel below an input drop-down list, and relies
 * on the IPrivacyMaskDynControl given to FinishControlCreation for page lookup and activation.
 * Each CreatePage call adds a drop-down entry whose ID is the video line. Only the first page
 * created is placed in the panel. Choosing another entry swaps the panel content for that line's
 * page from the logic's Pages map, then asks the logic to activate it.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design;
using static Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutDefs;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class FormsPrivacyMasksControl : UserControl, IPrivacyMasksView
    {
        public static string tr(string text)
        {
            return Translator.Translate("PrivacyMasks", text);
        }

        private IPrivacyMaskDynControl m_logic = null;

        private System.ComponentModel.IContainer components = null;

        public IDynControl Logic { get { return this.m_logic; } }

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int message, bool wParam, int lParam);

        public bool ContainsSubControl(string id)
        {
            return false;
        }

        public FormsPrivacyMasksControl()
        {
            this.InitializeComponent();

            // Places the page panel one REM_1 below the drop-down list, replacing the fixed
            // position set in InitializeComponent.
            m_pagePanel.Top = m_videoSelectionCB.Bottom + WinUtil.REM_1;

            this.Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
        }

        /// <summary>
        /// The logic is linked before the selection handler is hooked, so the handler never runs
        /// while m_logic is still null.
        /// </summary>
        public void FinishControlCreation(IPrivacyMaskDynControl parent)
        {   
            this.SuspendLayout();
            this.m_logic = parent;
            this.m_videoSelectionCB.SelectedIndexChanged += new EventHandler(this.m_tabControl_SelectedIndexChanged);

            m_videoSelectionCB.Label = tr("Input");

            this.ResumeLayout();
        }

        

        /// <summary>
        /// Adds the entry "Video&lt;n&gt;" with ID n and moves the selection back to the first
        /// entry. The list is shown only once it holds two or more entries. A page is built on
        /// every call, but it is added to the panel only while the panel is empty.
        /// </summary>
        public IPrivacyMasksPage CreatePage(int videoLine, int lastLine)
        {
            this.m_videoSelectionCB.Items.Add(new ComboBoxItem("Video" + (videoLine).ToString(), videoLine));
            m_videoSelectionCB.SelectedIndex = 0;
            m_videoSelectionCB.Visible = (m_videoSelectionCB.Items.Count > 1);

            PrivacyMasksPage tp = new PrivacyMasksPage(this.m_logic, videoLine);
            tp.Dock = DockStyle.Fill;
            //show first page from logic
            if (m_pagePanel.Controls.Count == 0)
                m_pagePanel.Controls.Add(tp as Control);
            return tp;
        }

        /// <summary>
        /// Returns the selected entry's ID, which is its video line, or 1 when nothing is selected.
        /// </summary>
        public int GetSelectedPageID()
        {
            ComboBoxItem cbi = (ComboBoxItem)this.m_videoSelectionCB.SelectedItem;
            if (cbi == null)
            {
                return 1;
            }

            return cbi.ID;
        }

        private void m_tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Frozen or initializing logic ignores the change, so the panel stays as it is and
            // nothing is activated.
            if (m_logic.State == ControlState.Freeze) return;
            if (m_logic.Init) return;

            int pageID = this.GetSelectedPageID();

            // get page
            if (this.m_logic.Pages.ContainsKey(pageID))
            {
                // Only pages that are WinForms controls can be shown in the panel.
                if (this.m_logic.Pages[pageID] is System.Windows.Forms.Control)
                {
                    m_pagePanel.Controls.Clear();
                    m_pagePanel.Controls.Add(this.m_logic.Pages[pageID] as Control);
                }
            }
            // Activation runs even when no page exists for the ID.
            m_logic.ActivatePages(pageID);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_videoSelectionCB = new DropDownList();
            this.m_pagePanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            //
            // m_videoSelectionCB
            //

            this.m_videoSelectionCB.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_videoSelectionCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_videoSelectionCB.Location = new System.Drawing.Point(3, 3);
            this.m_videoSelectionCB.Name = "m_videoSelectionCB";
            this.m_videoSelectionCB.TabIndex = 1;
            //
            // m_pagePanel
            //
            this.m_pagePanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_pagePanel.Location = new System.Drawing.Point(3, 43);
            this.m_pagePanel.Name = "m_pagePanel";
            this.m_pagePanel.Size = new System.Drawing.Size(554, 620);
            this.m_pagePanel.TabIndex = 3;
            //
            // FormsPrivacyMasksControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_pagePanel);
            this.Controls.Add(this.m_videoSelectionCB);
            this.Name = "FormsPrivacyMasksControl";
            this.Size = new System.Drawing.Size(560, 666);
            this.ResumeLayout(false);
        }

        DropDownList m_videoSelectionCB;
        System.Windows.Forms.Panel m_pagePanel;

        bool IPrivacyMasksView.Enabled { get => Enabled; set => Enabled = value; }
        bool IPrivacyMasksView.Visible { get => Visible; set => Visible = value; }
    }
}
