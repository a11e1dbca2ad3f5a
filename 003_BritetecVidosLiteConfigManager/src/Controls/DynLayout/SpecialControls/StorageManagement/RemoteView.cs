/*
 * Hosts a message, painted by a nested text field with an optional system icon drawn to its left,
 * a step label, and a bottom panel of buttons laid out from right to left. Callers fill the view
 * through SetMessage, SetStepInfo and SetupButton, which addresses buttons by their index in
 * m_buttons. A click is mapped back to that index and raised through ButtonClick. ResetButtons
 * clears the row and rebuilds it as one button at index 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    /// <summary>
    /// Flexible container to create iSCSI wizard UIs for remote controlled gca clients with basic message, step info and arbitrary button configuration.
    /// </summary>
    public class RemoteView : UserControl
    {
        /// <summary>
        /// Index order is both the button id reported by ButtonClick and the right-to-left
        /// placement order in m_buttonLayout.
        /// </summary>
        private List<Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button> m_buttons;
        /// <summary>
        /// Only X is used, as the gap between a button and the position to its right.
        /// </summary>
        private System.Drawing.Point m_buttonOffset = new System.Drawing.Point(5, 10);
        private System.Drawing.Icon m_icon;
        private System.Windows.Forms.Label m_stepInfo;
        private System.Windows.Forms.Panel m_buttonLayout;
        private RemoteView.ScalableTextField m_message;
        /// <summary>
        /// Class constructor.
        /// </summary>
        public RemoteView()
        {
            InitializeComponent();
            m_buttons = new List<Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button>();
            m_message.Text = m_stepInfo.Text = "";
            m_stepInfo.Enabled = false;
            m_icon = null;
            RemoveAllButtons();
        }

        #region Public mehtods

        /// <summary>
        /// Add or change button configuration. If id is current count, new button is initialized. id has to match index of buttons object.
        /// </summary>
        /// <param name="id">Button id.</param>
        /// <param name="label">Shown Button label.</param>
        public void SetupButton(int id, string label)
        {
            Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button btn;
            // Any id at or beyond Count appends a new button at index Count, so ids are expected
            // to be added in sequence for id - 1 to be the previous button.
            if (id >= m_buttons.Count)
            {
                btn = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
                m_buttons.Add(btn);
                m_buttonLayout.Controls.Add(btn);
                // Example with button width W: id 0 starts from the panel width 435 and lands at x
                // = 435 - 5 - W; id 1 starts from that x minus 10 and lands 15 px further left,
                // minus W.
                int predecessorX = m_buttonLayout.Width;
                if (id - 1 >= 0)
                {
                    predecessorX = m_buttons[id - 1].Location.X;
                }
                if (id != 0)
                {
                    predecessorX -= 10;
                }
                btn.Text = label;
                btn.Location = new Point(predecessorX - m_buttonOffset.X - btn.Width , 0);
                
                // The handler is attached only when a button is created; relabeling an existing
                // button reuses it without subscribing again.
                btn.Click += OnButtonClick;

                this.Refresh();
            }
            else
            {
                btn = m_buttons[id];
                btn.Text = label;
            }
            // Every call re-enables the button, so ResetButtons applies its enable flag only after
            // SetupButton.
            btn.Enabled = true;
        }

        /// <summary>
        /// Change button configuration and remove all other buttons
        /// </summary>
        /// <param name="enable"></param>
        public void ResetButtons(bool enable, bool resetText)
        {
            // The translated "Cancel" is the default label; with resetText false and a first
            // button present, that button's label is kept instead.
            string text = tr("Cancel");
            if (!resetText && m_buttons.Count > 0)
            {
                text = m_buttons[0].Text;
            }
            // Clearing first makes SetupButton create index 0 afresh at the rightmost position.
            RemoveAllButtons();
            SetupButton(0, text);
            m_buttons[0].Enabled = enable;
        }
        public void ResetButtons(bool enable)
        {
            ResetButtons(enable, true);
        }

        /// <summary>
        /// Remove all buttons
        /// </summary>
        public void RemoveAllButtons()
        {
            // Only listed buttons are removed; the step label also sits in m_buttonLayout and
            // stays.
            foreach (Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button btn in m_buttons)
            {
                m_buttonLayout.Controls.Remove(btn);
            }
            this.m_buttons.Clear();
        }

        /// <summary>
        /// Event callback for button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonClick(object sender, EventArgs e)
        {
            // The index is found by reference comparison; senders that are not in m_buttons raise
            // nothing.
            Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button btn = sender as Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button;
            if (btn != null)
            {
                for (int i = 0; i < m_buttons.Count; ++i)
                {
                    if (m_buttons[i] == btn)
                    {
                        if (ButtonClick != null)
                        {
                            ButtonClick(this, i);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns number of configured buttons.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfButtons()
        {
            return m_buttons.Count;
        }
    
        /// <summary>
        /// Returns list of buttons
        /// </summary>
        public List<Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button> Buttons { get { return m_buttons; } }

        /// <summary>
        /// Set the step indicator label.
        /// </summary>
        /// <param name="info"></param>
        public virtual void SetStepInfo(string info)
        {
            m_stepInfo.Text = info;
        }

        /// <summary>
        /// Set message and display corresponding system message box icon.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="icon"></param>
        public virtual void SetMessage(string message, MessageBoxIcon icon)
        {
            m_message.Text = message;
            // MessageBoxIcon.Information, Warning and Error share values with Asterisk,
            // Exclamation and Hand, so they take these cases too; None and unmapped values clear
            // the icon.
            switch (icon)
            {
                case MessageBoxIcon.Asterisk:
                    m_icon = SystemIcons.Information;
                    break;
                case MessageBoxIcon.Question:
                    m_icon = SystemIcons.Question;
                    break;
                case MessageBoxIcon.Exclamation:
                    m_icon = SystemIcons.Exclamation;
                    break;
                case MessageBoxIcon.Hand:
                    m_icon = SystemIcons.Error;
                break;
                default:
                    m_icon = null;
                    break;
            }
            // The icon is painted in OnPaint, so the view must be invalidated for a changed icon
            // to show.
            this.Invalidate();
        }

        #endregion

        #region Private members
        private string tr(string text)
        {
            return Translator.Translate("BasicRecording", text);
        }

        private void InitializeComponent()
        {
            m_message = new ScalableTextField();
            m_stepInfo = new System.Windows.Forms.Label();
            m_buttonLayout = new System.Windows.Forms.Panel();
            m_buttonLayout.SuspendLayout();
            SuspendLayout();
            // 
            // m_message
            // 
            m_message.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            m_message.AutoSize = true;
            m_message.Location = new System.Drawing.Point(63, 15);
            m_message.Name = "m_message";
            m_message.Size = new System.Drawing.Size(375, 194);
            m_message.TabIndex = 0;
            // 
            // m_stepInfo
            // 
            m_stepInfo.AutoSize = true;
            m_stepInfo.Location = new System.Drawing.Point(3, 4);
            m_stepInfo.Name = "m_stepInfo";
            m_stepInfo.Size = new System.Drawing.Size(37, 13);
            m_stepInfo.TabIndex = 1;
            m_stepInfo.Text = "Status";
            // 
            // m_buttonLayout
            // 
            m_buttonLayout.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            m_buttonLayout.Controls.Add(m_stepInfo);
            m_buttonLayout.Location = new System.Drawing.Point(3, 215);
            m_buttonLayout.Name = "m_buttonLayout";
            m_buttonLayout.Size = new System.Drawing.Size(435, 28);
            m_buttonLayout.TabIndex = 2;
            // 
            // RemoteView
            // 
            Controls.Add(m_buttonLayout);
            Controls.Add(m_message);
            Name = "RemoteView";
            Size = new System.Drawing.Size(441, 243);
            m_buttonLayout.ResumeLayout(false);
            m_buttonLayout.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_icon != null)
            {
                // Example: with the message at x = 63 and an icon w pixels wide, the icon is drawn
                // at x = 63 - w - 10, top-aligned with the message.
                e.Graphics.DrawIcon(m_icon, m_message.Left - m_icon.Width - 10, m_message.Top);
            }
        }
        #endregion
        /// <summary>
        /// Draws its text with DrawString inside the client rectangle, so long messages wrap to the
        /// control's width.
        /// </summary>
        private class ScalableTextField : System.Windows.Forms.UserControl
        {
            public override string Text
            {
                get
                {
                    return base.Text;
                }
                set
                {
                    base.Text = value;
                    // The text is only drawn in OnPaint, so a new value needs a repaint to appear.
                    Invalidate();
                }
            }
            protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
            {
                base.OnPaint(e);
                e.Graphics.DrawString(Text, System.Windows.Forms.Control.DefaultFont, System.Drawing.Brushes.Black, ClientRectangle);
            }
        }
        /// <summary>
        /// buttonId is the button's index in m_buttons, matching the id given to SetupButton.
        /// </summary>
        public delegate void ButtonClickHandler(RemoteView sender, int buttonId);
        public event ButtonClickHandler ButtonClick;
    }
}
