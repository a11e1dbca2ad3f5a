/*
 * Builds a dialog on the shared Ixdalin frame that stacks caller-supplied dynamic controls top to
 * bottom in a flow panel beneath the title divider, followed by Cancel and OK buttons. Each
 * dictionary key becomes the Name of its control, and the same dictionary is exposed through
 * DynControls, so the controls' state can be read after the dialog closes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Icons;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	/// <summary>
	/// Ixdalin like dialog which can have text and dynamic controls.
	/// </summary>
	public class GenericDynControlsDialog : IxdalinDialog
	{
		#region Fields

		private Dictionary<string, IDynControl> m_dynControls;
		private FlowLayoutPanel m_panel;
		#endregion

		#region Properties

		/// <summary>
		/// Gets the list of all dynamic controls 
		/// </summary>
		public Dictionary<string, IDynControl> DynControls { get { return m_dynControls; } }

		#endregion

		private string tr(string text)
		{
			return (Translator.Translate("GenericIxdalinDialog", text));
		}

		#region Interface
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="headline"></param>
		/// <param name="dynControls"></param>
		public GenericDynControlsDialog(string headline, Dictionary<string, IDynControl> dynControls)
		{
			this.SuspendLayout();

			Width = WinUtil.REM(28);
			Title = headline;

			m_panel = new FlowLayoutPanel();
			m_panel.SuspendLayout();
			m_panel.Name = "FlowLayoutPanel";
			m_panel.Location = new Point(REM_05, m_dividerY + REM_05);
			m_panel.FlowDirection = FlowDirection.TopDown;
			m_panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_panel.AutoSize = true;
			m_panel.Margin = new System.Windows.Forms.Padding(0);
			m_panel.Padding = new System.Windows.Forms.Padding(WinUtil.REM_1);
			m_panel.TabIndex = 0;
			m_panel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			Controls.Add(m_panel);

			m_dynControls = dynControls;
			int tabIndex = 0;
			// Tab order follows the dictionary's enumeration order, starting at 0.
			foreach (KeyValuePair<string, IDynControl> attribute in m_dynControls)
			{
				attribute.Value.Control.Name = attribute.Key;
				attribute.Value.Control.TabIndex = tabIndex;
				attribute.Value.Control.Padding = new Padding(0);
				attribute.Value.Control.Margin = new Padding(0);
				attribute.Value.Control.AutoSize = true;
				m_panel.Controls.Add(attribute.Value.Control);
				tabIndex++;
			}
			m_panel.ResumeLayout(true);
			m_panel.PerformLayout();

			// button handling
			Dictionary<string, DialogResult> buttonMap = new();
			// AddButtons places the first entry rightmost, so Cancel ends up to the right of OK.
			buttonMap.Add(tr("Cancel"), DialogResult.Cancel);
			buttonMap.Add(tr("OK"), DialogResult.OK);
			AddButtons(buttonMap);

			this.ResumeLayout(true);
			this.PerformLayout();
			// The buttons were positioned against the height at the time AddButtons ran. Because
			// they are anchored to the bottom, this resize moves them down under the panel, and
			// the dialog ends REM_2 plus one button height below the panel's bottom edge.
			this.Height = m_panel.Bottom + m_buttons.FirstOrDefault().Value.Height + REM_2;
		}
		
		#endregion
	}
}
