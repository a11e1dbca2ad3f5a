/*
 * Shows a borderless, themed modal message dialog built from image buttons, with an optional
 * "don't show again" check box whose state is read from and written back to the application
 * configuration under a given path. The static Show methods build an instance and add buttons
 * tagged with their DialogResult, then set Text, which measures the message, sizes the form and
 * places the buttons. A button click stores its tag in a shared static result and disposes the
 * form, which ends ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.Forms;

namespace Britetec.VidosLite
{
/// <summary>
/// Zusammenfassung für MessageBox.
/// </summary>
public class MessageBox : Form
{
/// <summary>
/// Its member names become one path segment in GenerateXpath.
/// </summary>
public enum Application {Viewer, MonitorWall, ArchivePlayer, StandalonePlayer, ConfigurationManager, unkown};

private System.ComponentModel.Container components;
private Label label1;

protected Label Caption;
protected ShadowPanel panel;
private ShadowBox messageArea;
protected ImageButton[] buttons;
protected static ToolTip tooltip = new ToolTip();

/// <summary>
/// Static, so it is shared by every open box; MessageBox_Close writes it, and the xpath overload of
/// Show returns it.
/// </summary>
private static DialogResult result;
public static Icon DefaultIcon = null;

// extra height reserved for a progressbar (used by ProgressPanel)
protected int progressHeight;

protected ImageButton m_checkBox;
protected Label m_checkBoxText;
protected bool m_dontShowAgainVisible;

public bool DontShowAgain
{
get { return m_checkBox.Checked; }
set { m_checkBox.Checked = value; }
}

/// <summary>
/// Read by layout (to place or hide the check box) and by Show (to decide whether to save the check
/// box state).
/// </summary>
public bool DontShowAgainVisible
{
get { return m_dontShowAgainVisible; }
set { m_dontShowAgainVisible = value;}
}

public MessageBox()
{
InitializeComponent();

Caption.Font = new Font(this.Font.FontFamily, 10);

BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
this.ForeColor = Color.White;
this.StartPosition = FormStartPosition.CenterParent;

// Icon festlegen, falls vorhanden:
this.Icon = DefaultIcon;

// Lets a click on the label toggle the check box as well as a click on the image.
m_checkBoxText.Click += new EventHandler(m_checkBoxText_Click);
}

protected static string tr(string text) {
	return Translator.Translate("MessageBox",text);
}

private void m_checkBoxText_Click(object sender, EventArgs e)
{
m_checkBox.Checked = !m_checkBox.Checked;
}

/// <summary>
/// Sizes the form around the measured message; the width is at least 200, and the label is 1.1
/// times the text size. For text measured at 150x20: the label is 220x22, the form is 292 wide and
/// 142 high (with progressHeight 0), which is above the 136 minimum.
/// </summary>
private void layout()
{
Graphics g = CreateGraphics();
	g.PageUnit = GraphicsUnit.Pixel;
	System.Drawing.SizeF size = g.MeasureString(Text, this.Font);
g.Dispose();

if (size.Width < 200.0)
	size.Width = 200;

label1.Size = new Size((int) (size.Width * 1.1), (int) (size.Height * 1.1));
label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

Size = new Size(label1.Width + 8 + 16 + 48, label1.Height + 8 + 56 + 32 + 16 + 8 + progressHeight);
if (Size.Height < 136)
	Size = new Size(Size.Width, 136);

// position buttons
if(buttons == null)
	return;

// Right-aligns buttons at 40-pixel steps, 52 pixels above the bottom edge; for a 292-wide form
// with two buttons, x is 172 and then 212.
int x = (this.Width - buttons.Length * 40) - 40;

foreach(ImageButton b in buttons)
	{
	b.Location = new Point(x, this.Height - 52);
	x += 40;
	}
// position checkbox
if(DontShowAgainVisible)
	{
	// Vertically centres the check box on the first button's row.
	m_checkBox.Location = new Point(Caption.Location.X, buttons[0].Location.Y + (buttons[0].Height-m_checkBox.Height)/2);
	m_checkBoxText.Location = new Point(m_checkBox.Location.X+m_checkBox.Width+1, m_checkBox.Location.Y+2);
	}
else
	{
	m_checkBox.Visible = false;
	m_checkBoxText.Visible = false;
	}
}

/// <summary>
/// Hides Form.Text. The setter runs layout, so buttons, DontShowAgainVisible and progressHeight
/// must be set before it, or they are not placed.
/// </summary>
public string Text
	{
	get
	{
	return label1.Text;
	}
	set
	{
	label1.Text = value;
	layout();
	}
	}

/// <summary>
/// Fixed single-OK box; the value returned comes from ShowDialog, not from the static result.
/// </summary>
public static DialogResult Show(string text, string _caption)
{
MessageBox form = new MessageBox();

form.buttons = new ImageButton[1];
form.buttons[0] = new ImageButton();
form.buttons[0].Images = "Button_Apply.png";
form.buttons[0].Tag = DialogResult.OK;
form.panel.Controls.Add(form.buttons[0]);
form.buttons[0].Click += new EventHandler(form.MessageBox_Close);

form.AcceptButton = form.buttons[0];

tooltip.SetToolTip(form.buttons[0], tr("OK"));

form.Text = text;
form.Caption.Text = _caption;

return form.ShowDialog();
}

public static DialogResult Show(string text, string _caption, MessageBoxButtons buttons)
{
	// A null literal cannot convert to MessageBoxIcon, so this call resolves to the string xpath
	// overload and shows the custom box without a check box.
	return Show(text, _caption, buttons, null);
}

/// <summary>
/// The callers' form of the framework's message box, shown by the framework's box (this box drew its white text
/// and missing button images on the white dialog background: a blank white box).
/// </summary>
public static DialogResult Show(string text, string _caption, MessageBoxButtons buttons, MessageBoxIcon icon)
{
	return System.Windows.Forms.MessageBox.Show(text, _caption, buttons, icon);
}

public static DialogResult Show(string text, string _caption, MessageBoxButtons buttons, string xpath)
{
	return Show(text, _caption, buttons, xpath, ContentAlignment.TopLeft);
	}

public static DialogResult Show(string text, string _caption, MessageBoxButtons buttons, string xpath, ContentAlignment messageAlign)
{
	MessageBox form = new MessageBox();

	form.Caption.Text = _caption;

	// If a true value is already stored at xpath, the box is skipped and Ignore is returned
	// without any dialog.
	if (xpath != null)
	{
		form.DontShowAgainVisible = true;
		form.DontShowAgain = Config.AppConfig.GetBool(xpath, false);
		if (form.DontShowAgain)
		{
			// soll nicht angezeigt werden.
			return DialogResult.Ignore;
		}
	}
	else
	{
		form.DontShowAgainVisible = false;
	}

	// Only OK and OKCancel are built here; any other value throws before the box is shown.
	switch(buttons)
		{
		case MessageBoxButtons.OK:
			form.buttons = new ImageButton[1];
			form.buttons[0] = new ImageButton();
			form.buttons[0].Images = "Button_Apply.png";
			form.buttons[0].Tag = DialogResult.OK;

			tooltip.SetToolTip(form.buttons[0], tr("OK"));
			break;

		case MessageBoxButtons.OKCancel:
			form.buttons = new ImageButton[2];
			form.buttons[0] = new ImageButton();
			form.buttons[0].Images = "Button_Apply.png";
			form.buttons[0].Tag = DialogResult.OK;

			form.buttons[1] = new ImageButton();
			form.buttons[1].Images = "Button_Cancel.png";
			form.buttons[1].Tag = DialogResult.Cancel;

			tooltip.SetToolTip(form.buttons[0], tr("OK"));
			tooltip.SetToolTip(form.buttons[1], tr("Cancel"));
			break;

		default:
			throw new InvalidEnumArgumentException();
		}

	foreach(ImageButton b in form.buttons)
		{
		b.Click += new EventHandler(form.MessageBox_Close);
		form.panel.Controls.Add(b);
		}

	// Enter triggers the first button, and Escape triggers the second if there is one.
	form.AcceptButton = form.buttons[0];
	if(form.buttons.Length>1)
		form.CancelButton = form.buttons[1];

	form.Text = text;
	form.label1.TextAlign = messageAlign;

	form.ShowDialog();

	// Saves the check box state under the same path, so a checked box suppresses later calls with
	// that path.
	if (form.DontShowAgainVisible)
		Config.SetBoolValue(Config.ConfigFile.AppConfig, xpath, form.DontShowAgain);

	return result;
	}

/// <summary>
/// The button's Tag must hold a DialogResult; disposing the form ends the modal loop.
/// </summary>
protected void MessageBox_Close(object sender, System.EventArgs e)
	{
	result = (DialogResult)((Control) sender).Tag;
	this.Dispose(true);
	}

protected override void Dispose(bool disposing)
{
if (disposing)
{
if (components != null) 
	{
	components.Dispose();
	}
}
base.Dispose(disposing);
}

private void InitializeComponent() {
			this.panel = new Britetec.Forms.ShadowPanel();
			this.m_checkBoxText = new System.Windows.Forms.Label();
			this.m_checkBox = new Britetec.Forms.ImageButton();
			this.label1 = new System.Windows.Forms.Label();
			this.Caption = new System.Windows.Forms.Label();
			this.messageArea = new Britetec.Forms.ShadowBox();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel
			// 
			this.panel.Border = 0;
			this.panel.Controls.Add(this.m_checkBoxText);
			this.panel.Controls.Add(this.m_checkBox);
			this.panel.Controls.Add(this.label1);
			this.panel.Controls.Add(this.Caption);
			this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel.Location = new System.Drawing.Point(0, 0);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(292, 260);
			this.panel.TabIndex = 0;
			this.panel.TopExtraBorder = 0;
			// 
			// m_checkBoxText
			// 
			this.m_checkBoxText.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.m_checkBoxText.AutoSize = true;
			this.m_checkBoxText.Location = new System.Drawing.Point(20, 235);
			this.m_checkBoxText.Name = "m_checkBoxText";
			this.m_checkBoxText.Size = new System.Drawing.Size(35, 13);
			this.m_checkBoxText.TabIndex = 2;
			this.m_checkBoxText.Text = "Don\'t show again";
			// 
			// m_checkBox
			// 
			this.m_checkBox.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.m_checkBox.DialogResult = System.Windows.Forms.DialogResult.None;
			this.m_checkBox.HasRegion = true;
			this.m_checkBox.ImageCount = 9;
			this.m_checkBox.ImageIndex = 0;
			this.m_checkBox.Images = "Button_Select_Burnjob.png";
			this.m_checkBox.Location = new System.Drawing.Point(5, 232);
			this.m_checkBox.Name = "m_checkBox";
			this.m_checkBox.Size = new System.Drawing.Size(16, 16);
			this.m_checkBox.TabIndex = 1;
			this.m_checkBox.Checkable = true;
			this.m_checkBox.Text = "imageButton1";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(27, 49);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(216, 180);
			this.label1.TabIndex = 0;
			this.label1.Text = "label1";
			// 
			// Caption
			// 
			this.Caption.Location = new System.Drawing.Point(20, 17);
			this.Caption.Name = "Caption";
			this.Caption.Size = new System.Drawing.Size(173, 21);
			this.Caption.TabIndex = 0;
			// 
			// messageArea
			// 
			this.messageArea.Border = 1;
			this.messageArea.DarkEdgeColor = System.Drawing.Color.Empty;
			this.messageArea.LightEdgeColor = System.Drawing.Color.Empty;
			this.messageArea.Location = new System.Drawing.Point(8, 24);
			this.messageArea.Name = "messageArea";
			this.messageArea.Size = new System.Drawing.Size(276, 224);
			this.messageArea.TabIndex = 0;
			// 
			// MessageBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 260);
			this.Controls.Add(this.panel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "MessageBox";
			this.Text = "MessageBox";
			this.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
			this.panel.ResumeLayout(false);
			this.panel.PerformLayout();
			this.ResumeLayout(false);

		}

/// <summary>
/// For example, Viewer and "x" give "/config/messagebox/Viewer/x".
/// </summary>
public static string GenerateXpath(Application app, string description)
	{
	return "/config/messagebox/" + app.ToString() + "/" + description;
	}
}
}
