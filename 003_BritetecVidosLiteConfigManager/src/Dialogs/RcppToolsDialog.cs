/*
 * A fixed-size dialog turns pasted log lines into readable text. The button's click handler passes
 * the input box text to ParseLogfileString, which decodes hex byte pairs, then writes either the
 * decoded text or a fallback message to the output box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class RcppToolsDialog : Form
    {
        private IContainer components;
        private Label m_labelInput;
        private TextBox m_textBoxInput;
        private Label m_labelOutput;
        private TextBox m_textBoxOutput;
        private ToolStrip toolStrip1;
        private ToolStripButton m_toolStripButtonParseLogfileString;

        public RcppToolsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true only when at least one character was decoded; text is empty on false.
        /// </summary>
        public bool ParseLogfileString( string input, out string text )
        {
            text = string.Empty;
            if( string.IsNullOrWhiteSpace( input ) )
                return false;

            StringBuilder sb = new StringBuilder();
            string[] lineParts = input.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
            foreach( string part in lineParts )
            {
                string[] parts = part.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
                // Lines with fewer than three space-separated tokens are skipped; the first token
                // is never decoded.
                if( 3 <= parts.Length )
                {
                    for( int i = 1; i < parts.Length; i++ )
                    {
                        string hexPart = parts[i];
                        // The first token that is not an even length from 2 to 8 ends decoding of
                        // that line, so later tokens on it are ignored.
                        if( 2 > hexPart.Length || 8 < hexPart.Length || 0 != hexPart.Length % 2 )
                            break;

                        for( int j = 0; j < hexPart.Length; j += 2 )
                        {
                            string code = hexPart.Substring( j, 2 );
                            // Pairs that are not valid hex, and zero bytes, are dropped. For
                            // example, "10:00 4142 43" yields "ABC".
                            if( byte.TryParse( code, NumberStyles.HexNumber, null, out byte b ) && 0 != b )
                                sb.Append( (char)b );
                        }
                    }
                }
            }
            text = sb.ToString();
            return 0 < text.Length;
        }

        private void m_toolStripButtonParseString_Click( object sender, EventArgs e )
        {
            // The output box is overwritten on every click.
            if( ParseLogfileString( m_textBoxInput.Text, out string text ) )
            {
                m_textBoxOutput.Text = text;
                return;
            }
            m_textBoxOutput.Text = "No text parsed.";
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
                components.Dispose();
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager( typeof( RcppToolsDialog ) );
            m_labelInput = new Label();
            m_textBoxInput = new TextBox();
            m_labelOutput = new Label();
            m_textBoxOutput = new TextBox();
            toolStrip1 = new ToolStrip();
            m_toolStripButtonParseLogfileString = new ToolStripButton();
            toolStrip1.SuspendLayout();
            SuspendLayout();

            m_labelInput.AutoSize = true;
            m_labelInput.Location = new Point( 12, 41 );
            m_labelInput.Name = "m_labelInput";
            m_labelInput.Size = new Size( 31, 13 );
            m_labelInput.TabIndex = 1;
            m_labelInput.Text = "Input";

            m_textBoxInput.Font = new Font( "Lucida Console", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0 );
            m_textBoxInput.Location = new Point( 12, 68 );
            m_textBoxInput.Multiline = true;
            m_textBoxInput.Name = "m_textBoxInput";
            m_textBoxInput.ScrollBars = ScrollBars.Both;
            m_textBoxInput.Size = new Size( 644, 240 );
            m_textBoxInput.TabIndex = 2;

            m_labelOutput.AutoSize = true;
            m_labelOutput.Location = new Point( 9, 335 );
            m_labelOutput.Name = "m_labelOutput";
            m_labelOutput.Size = new Size( 39, 13 );
            m_labelOutput.TabIndex = 3;
            m_labelOutput.Text = "Output";

            m_textBoxOutput.Font = new Font( "Lucida Console", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0 );
            m_textBoxOutput.Location = new Point( 12, 366 );
            m_textBoxOutput.Multiline = true;
            m_textBoxOutput.Name = "m_textBoxOutput";
            m_textBoxOutput.ScrollBars = ScrollBars.Both;
            m_textBoxOutput.Size = new Size( 644, 256 );
            m_textBoxOutput.TabIndex = 4;

            toolStrip1.Items.AddRange( new ToolStripItem[] { m_toolStripButtonParseLogfileString } );
            toolStrip1.Location = new Point( 0, 0 );
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new Size( 670, 25 );
            toolStrip1.TabIndex = 6;
            toolStrip1.Text = "toolStrip1";

            m_toolStripButtonParseLogfileString.DisplayStyle = ToolStripItemDisplayStyle.Text;
            m_toolStripButtonParseLogfileString.Image = (Image)resources.GetObject( "m_toolStripButtonParseLogfileString.Image" );
            m_toolStripButtonParseLogfileString.ImageTransparentColor = Color.Magenta;
            m_toolStripButtonParseLogfileString.Name = "m_toolStripButtonParseLogfileString";
            m_toolStripButtonParseLogfileString.Size = new Size( 72, 22 );
            m_toolStripButtonParseLogfileString.Text = "Parse string";
            m_toolStripButtonParseLogfileString.ToolTipText = "Parse logfile string";
            m_toolStripButtonParseLogfileString.Click += new EventHandler( m_toolStripButtonParseString_Click );

            AutoScaleDimensions = new SizeF( 6f, 13f );
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size( 670, 634 );
            Controls.Add( toolStrip1 );
            Controls.Add( m_textBoxOutput );
            Controls.Add( m_labelOutput );
            Controls.Add( m_textBoxInput );
            Controls.Add( m_labelInput );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "RcppToolsDialog";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "RCP+ Tools";
            toolStrip1.ResumeLayout( false );
            toolStrip1.PerformLayout();
            ResumeLayout( false );
            PerformLayout();
        }
    }
}
