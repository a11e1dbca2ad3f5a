/*
 * Reuses the message box as a modal progress dialog with a single Cancel button and a 0–100
 * progress bar. It reserves 32 extra pixels of height before setting Text, so that layout sizes
 * the form to fit. The bar is then placed from the resulting Width and Height.
 */
using System;
using System.Windows.Forms;

namespace Britetec.VidosLite {
public class ProgressPanel : MessageBox {
private Britetec.Forms.Progressbar progressBar;

public int Progress
	{
	get { return progressBar.Value; }
	set {progressBar.Value = value;}
	}

public ProgressPanel(string text, string caption,MessageBoxButtons _buttons)
	{
	Caption.Text = caption;
	
	// Must be set before base.Text below, since layout reads it.
	progressHeight = 32;

	base.buttons = new Britetec.Forms.ImageButton[1];
	base.buttons[0] = new Britetec.Forms.ImageButton();
	base.buttons[0].Images = "Button_Cancel.png";
	base.buttons[0].Tag = DialogResult.Cancel;
	CancelButton = base.buttons[0];
	
	tooltip.SetToolTip(buttons[0], tr("Cancel"));
	
	base.buttons[0].Click += new EventHandler(MessageBox_Close);
	base.panel.Controls.Add(base.buttons[0]);

	base.Text = text;
	progressBar = new Britetec.Forms.Progressbar();

	progressBar.Maximum = 100;
	progressBar.Minimum = 0;
	progressBar.Resolution = 1;
	
	progressBar.Height = 16;
	
	progressBar.Width = Width - 50;
	progressBar.Left = 25;
	// Sits just above the button row, which layout places at Height - 52.
	progressBar.Top = Height - 52 - progressHeight;
	
	base.panel.Controls.Add(progressBar);
	}
}
}
