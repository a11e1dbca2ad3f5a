/*
 * A settings dialog that shows one labelled input control per SettingsItem in a two-column table
 * with OK and Cancel buttons below. Items come either from a caller-supplied list or from an XML
 * string whose root children describe a control type, an ID and control-specific attributes.
 * Controls that get change handlers are also stored in a control-to-item map, which the ID and
 * label lookups search and which change events use to find the item to report. SettingsItem
 * converts each control's value to and from a string. A static helper also shows arbitrary content
 * in an auto-sizing modal form closed by two IDynControl signals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using CheckBox = System.Windows.Forms.CheckBox;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Xml;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	/// <summary>
	/// Modal form built at run time: rows are created in EditMultipleValuesDialogPriv, and the OK
	/// button's enabled state follows the mandatory items.
	/// </summary>
	public class EditMultipleValuesDialog : Form
	{
		public delegate void ValueChangedDelegate(EditMultipleValuesDialog instance, SettingsItem settingsItem);
		/// <summary>
		/// Called after valueChanged, with the same item, for each change on a registered control.
		/// </summary>
		public Action<SettingsItem> valueChangedAction;
		public delegate void CloseDialogDelegate(EditMultipleValuesDialog instance, DialogResult result);
		public event ValueChangedDelegate valueChanged;
		/// <summary>
		/// When subscribed, OK raises this event instead of closing the form, so the subscriber
		/// decides whether and how the dialog closes.
		/// </summary>
		public event CloseDialogDelegate closeDialog;

		public Design.IxdalinStyle2018.Button ButtonOK { get { return m_buttonOK; } }

		private TableLayoutPanel m_tableLayoutPanel = null;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonOK;
		private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonCancel;
		private List<SettingsItem> m_settings = null;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Holds only items without a DynControl, keyed by their control instance; a control
		/// already present is not added twice.
		/// </summary>
		private Dictionary<Control, SettingsItem> m_settingsItemByControl = new Dictionary<Control, SettingsItem>();

		/// <summary>
		/// Expects a root element whose child elements each become one item, with the text content
		/// as label and attributes cid, control, valuemap, minval, maxval and decimalplaces.
		/// </summary>
		public EditMultipleValuesDialog(string text, string xml)
		{
			XmlDocument doc = new XmlDocument();

			try
			{
				doc.LoadXml(xml);
			}
			catch (Exception ex)
			{
				CmLog.Log(LoggingType.Warning, "EditMultipleValuesDialog: " + ex.Message);
				// On malformed XML the constructor returns before EditMultipleValuesDialogPriv
				// runs, so the form gets no rows or buttons.
				return;
			}

			List<SettingsItem> settings = new List<SettingsItem>();

			foreach (XmlNode node in doc.ChildNodes)
			{
				if (node.LocalName == "root")
				{
					foreach (XmlNode childNode in node.ChildNodes)
					{
						SettingsItem si = new SettingsItem();
						settings.Add(si);

						si.LabelText = childNode.InnerText;
						// Attributes are handled in document order, so the control attribute must
						// come before valuemap, minval, maxval or decimalplaces, which cast the
						// control created by it.
						foreach (XmlAttribute attr in childNode.Attributes)
						{
							switch (attr.Name)
							{
								case "cid":
									si.ID = attr.Value;
									break;
								case "control":
									switch (attr.Value)
									{
										case "textbox":
											si.Control = new TextBox();
											break;
										case "combobox":
											si.Control = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
											break;
										case "spinbox":
											si.Control = new NumericUpDown();
											break;
										case "checkbox":
											si.Control = new CheckBox();
											break;
									}
									break;
								case "valuemap":
									// For example "1=Low|2=High" yields two items, each built as
									// ComboBoxItem(right part, left part); entries without '=' are
									// skipped and parts after a second '=' are ignored.
									string[] values = attr.Value.Split("|".ToCharArray());
									foreach (string val in values)
									{
										string[] keyValue = val.Split("=".ToCharArray());
										if (keyValue != null && keyValue.Length >= 2)
										{
											((ComboBox)si.Control).Items.Add(new ComboBoxItem(keyValue[1], keyValue[0]));
										}
									}
									break;
								case "minval":
									((NumericUpDown)si.Control).Minimum = GuardedConvert.ToDecimal(attr.Value);
									break;
								case "maxval":
									((NumericUpDown)si.Control).Maximum = GuardedConvert.ToDecimal(attr.Value);
									break;
								case "decimalplaces":
									((NumericUpDown)si.Control).DecimalPlaces = GuardedConvert.ToInt32(attr.Value);
									break;
							}
						}
					}
				}
			}
			EditMultipleValuesDialogPriv(text, settings);
		}

		public EditMultipleValuesDialog(string text, List<SettingsItem> settings)
		{
			EditMultipleValuesDialogPriv(text, settings);
		}

		/// <summary>
		/// Must run exactly once per instance: it calls InitializeComponent, creates the OK button
		/// that CheckButtonOK reads, and sets m_settings; both constructors route here.
		/// </summary>
		public void EditMultipleValuesDialogPriv(string text, List<SettingsItem> settings)
		{
			InitializeComponent();
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			m_settings = settings;

			Icon = IconManager.CmIcon;
			BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;

			m_tableLayoutPanel = new TableLayoutPanel();
			m_tableLayoutPanel.Anchor = AnchorStyles.Left | AnchorStyles.Top;
			m_tableLayoutPanel.Width = 350;
			m_tableLayoutPanel.ColumnCount = 2;

			m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			m_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

			m_tableLayoutPanel.Location = new Point(12, 12);
			m_tableLayoutPanel.Name = "m_tableLayoutPanel";
			m_tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_tableLayoutPanel.AutoSize = true; 
			m_tableLayoutPanel.TabIndex = 0;
			m_tableLayoutPanel.Padding = new Padding(10);

			// Each item takes row i, with its label in column 0 and its control in column 1; the
			// buttons go into the extra row after the last item.
			m_tableLayoutPanel.RowCount = settings.Count;
			int i = 0;
			foreach (SettingsItem si in settings)
			{
				Label label = new Label();
				label.Text = si.LabelText;
				label.AutoSize = false;
				label.Width = 350;
				m_tableLayoutPanel.Controls.Add(label, 0, i);

				// Items with a DynControl are wrapped in a panel sized to their control, get no
				// change handler and are not put into m_settingsItemByControl, so the lookup and
				// set methods never find them.
				if (si.DynControl != null)
				{
					Panel p = new Panel();
					p.Size = si.Control.Size;
					p.Controls.Add(si.Control);
					si.Control.Parent = p;
					m_tableLayoutPanel.Controls.Add(p, 1, i);
				}
				else
				{
					si.Control.Width = 350;
					si.Control.Anchor = AnchorStyles.Left | AnchorStyles.Top;
					m_tableLayoutPanel.Controls.Add(si.Control, 1, i);

					// add event-handlers
					if (si.Control.GetType() == typeof(TextBox))
					{
						((TextBox)si.Control).TextChanged += Control_TextChanged;
					}
					else if (si.Control.GetType() == typeof(ComboBox))
					{
						((ComboBox)si.Control).SelectedIndexChanged += Control_SelectedIndexChanged;
					}
					else if (si.Control.GetType() == typeof(CheckBox))
					{
						((CheckBox)si.Control).CheckedChanged += Control_CheckedChanged;
					}
					else if (si.Control.GetType() == typeof(NumericUpDown))
					{
						((NumericUpDown)si.Control).ValueChanged += Control_ValueChanged;
					}
					else if (si.Control.GetType() == typeof(PasswordEdit))
					{
						((PasswordEdit)si.Control).passwordChanged += PasswordEdit_passwordChanged;
					}

					// The exact-type checks above attach handlers only to the five listed classes;
					// subclasses get none but are still registered here for lookup.
					if (!m_settingsItemByControl.ContainsKey(si.Control))
					{
						m_settingsItemByControl.Add(si.Control, si);
					}
				}

				m_tableLayoutPanel.RowStyles.Add(new RowStyle());
				++i;
			}

			m_buttonOK = new Design.IxdalinStyle2018.Button();
			m_buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			m_buttonOK.Location = new System.Drawing.Point(0, 0);
			m_buttonOK.Name = "m_buttonOK";
			m_buttonOK.Size = new System.Drawing.Size(75, 23);
			m_buttonOK.TabIndex = 1;
			m_buttonOK.Text = "OK";
			m_buttonOK.UseVisualStyleBackColor = true;
			m_buttonOK.Click += new EventHandler(m_buttonOK_Click);
			m_tableLayoutPanel.Controls.Add(m_buttonOK, 0, i);

			m_buttonCancel = new Design.IxdalinStyle2018.Button();
			m_buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
			// Setting DialogResult on this button closes a modally shown form without a click
			// handler.
			m_buttonCancel.DialogResult = DialogResult.Cancel;
			m_buttonCancel.Location = new System.Drawing.Point(0, 0);
			m_buttonCancel.Name = "m_buttonCancel";
			m_buttonCancel.Size = new System.Drawing.Size(75, 23);
			m_buttonCancel.TabIndex = 2;
			m_buttonCancel.Text = "Cancel";
			m_buttonCancel.UseVisualStyleBackColor = true;
			m_tableLayoutPanel.Controls.Add(m_buttonCancel, 1, i);

			Controls.Add(m_tableLayoutPanel);
			Text = text;
			// Sets the initial OK state from the values present at construction.
			CheckButtonOK();
		}

		/// <summary>
		/// Shows content in a new modal form and returns its result; the form closes when okControl
		/// or cancalControl raises valueChanged, because setting DialogResult on a modal form
		/// closes it. The parent argument only switches the start position to screen center.
		/// </summary>
		public static DialogResult CreateGenericAutoSizeDialog(string title, Control content, IDynControl okControl, IDynControl cancalControl, Control parent = null)
		{
			DialogResult createdResult = DialogResult.None;
			var dialog = new Form();
			dialog.Icon = IconManager.CmIcon;
			dialog.BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.DialogBackgroundColor;
			dialog.SuspendLayout();
			if (parent != null)
			{
				dialog.StartPosition = FormStartPosition.CenterScreen;
			}
			dialog.Height = 200;

			dialog.MinimumSize = new Size(400, 200);
			dialog.Text = title;
			dialog.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			dialog.Padding = new Padding(0, 0, 10, 10);
			dialog.FormBorderStyle = FormBorderStyle.FixedSingle;
			dialog.MaximizeBox = false;
			dialog.MinimizeBox = false;
			dialog.AutoScroll = false;
			dialog.AutoSize = true;

			DynLayoutDefs.ValueChangedDelegate okEvent = (dynBox) =>
			{
				if (dialog != null)
				{
					dialog.DialogResult = DialogResult.OK;
				}
			};
			DynLayoutDefs.ValueChangedDelegate cancelEvent = (dynBox) =>
			{
				if (dialog != null)
				{
					dialog.DialogResult = DialogResult.Cancel;
				}
			};

			okControl.valueChanged += okEvent;
			cancalControl.valueChanged += cancelEvent;

			if (okControl.Control != null)
			{
				okControl.Control.Dock = DockStyle.Fill;
				okControl.Control.Margin = new Padding(3, 10, 3, 10);
			}

			if (cancalControl.Control != null)
			{
				cancalControl.Control.Dock = DockStyle.Fill;
				cancalControl.Control.Margin = new Padding(3, 10, 3, 10);
				cancalControl.Control.LocationChanged += OnButtonsChange;
				cancalControl.Control.VisibleChanged += OnButtonsChange;
			}

			// Content is pinned at (10,10) and not docked, so the form's AutoSize grows around its
			// own size.
			content.Location = Point.Empty; content.Top = content.Left = 10;
			content.Anchor = AnchorStyles.Left | AnchorStyles.Top;
			content.Dock = DockStyle.None;
			content.Margin = new Padding(0);

			dialog.Controls.Add(content);
			dialog.ResumeLayout();
			if (cancalControl.Control != null)
			{
				// Runs once after layout resumes so the maximum height is capped before the form
				// is shown.
				OnButtonsChange(cancalControl.Control, new EventArgs());
			}

			// Tab order is content first, then every non-label child of content, then cancel, then
			// OK.
			int proposedTabIndex = 1;
			content.TabIndex = proposedTabIndex++;
			foreach (Control contentControl in content.Controls)
			{
				if (contentControl is Label)
				{
					continue;
				}
				contentControl.TabStop = true;
				contentControl.TabIndex = proposedTabIndex++;
			}
			if (cancalControl.Control != null)
			{
				cancalControl.Control.TabIndex = proposedTabIndex++;
			}
			if (okControl.Control != null)
			{
				okControl.Control.TabIndex = proposedTabIndex++;
			}

			createdResult = dialog.ShowDialog();

			// Content is detached before Dispose so disposing the form does not dispose the
			// caller's control along with it.
			if (content.Parent != null)
			{
				content.Parent.Controls.Remove(content);
			}
			dialog.Dispose();

			if (cancalControl.Control != null)
			{
				cancalControl.Control.TabIndex = proposedTabIndex++;
				cancalControl.Control.LocationChanged -= OnButtonsChange;
				cancalControl.Control.VisibleChanged -= OnButtonsChange;
			}
			// Removing both lambdas keeps the IDynControls from referencing the disposed form.
			okControl.valueChanged -= okEvent;
			cancalControl.valueChanged -= cancelEvent;

			return createdResult;
		}

		/// <summary>
		/// Caps the dialog's height so its bottom edge ends just below the cancel control; it only
		/// acts when that control has no children of its own.
		/// </summary>
		private static void OnButtonsChange(object sender, EventArgs e)
		{
			Control control = sender as Control;
			if (control.Controls.Count == 0)
			{
				Form dialog = control.FindForm();
				if (dialog == null) 
				{ 
					return;
				}
				// Converts the control's location from its parent's coordinates to the dialog's
				// client coordinates via screen coordinates.
				Point catagoryPos = dialog.PointToClient(control.Parent.PointToScreen(control.Location));
				Rectangle clientSize = dialog.RectangleToScreen(dialog.ClientRectangle);

				var titleBarHeight = clientSize.Top - dialog.Top + control.Parent.Location.X;
				// For example with Y 150, height 23, bottom margin 10, bottom padding 0 and a
				// titleBarHeight of 30, the maximum height becomes 213; the width cap is 1000.
				dialog.MaximumSize = new Size(1000, Math.Abs(catagoryPos.Y) + control.Height + control.Margin.Bottom + control.Padding.Bottom + titleBarHeight);
			}
		}

		/// <summary>
		/// Get the first control with the specified ID
		/// </summary>
		/// <param name="id">The ID used when adding the control to the dialog</param>
		/// <returns></returns>
		public Control GetControl(string id)
		{
			// Linear search over registered controls; the first matching entry in enumeration
			// order wins, and unregistered DynControl items are never found.
			foreach (KeyValuePair<Control, SettingsItem> kvp in m_settingsItemByControl)
			{
				if (kvp.Value.ID == id)
				{
					return kvp.Key;
				}
			}
			return null;
		}

		public string GetControlValue(string id)
		{
			foreach (KeyValuePair<Control, SettingsItem> kvp in m_settingsItemByControl)
			{
				if (kvp.Value.ID == id)
				{
					return kvp.Value.ControlValue;
				}
			}
			// An unknown ID returns the same empty string as an empty control value.
			return "";
		}

		public string GetControlValueByName(string name)
		{
			foreach (KeyValuePair<Control, SettingsItem> kvp in m_settingsItemByControl)
			{
				if (kvp.Value.LabelText == name)
				{
					return kvp.Value.ControlValue;
				}
			}
			return "";
		}

		public SettingsItem GetSettingsItem(string id)
		{
			foreach (KeyValuePair<Control, SettingsItem> kvp in m_settingsItemByControl)
			{
				if (kvp.Value.ID == id)
				{
					return kvp.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Silently does nothing when the ID is not registered; setting a value on a registered
		/// control fires its change handler and so the valueChanged notifications.
		/// </summary>
		public void SetControlValue(string id, string val)
		{
			foreach (KeyValuePair<Control, SettingsItem> kvp in m_settingsItemByControl)
			{
				if (kvp.Value.ID == id)
				{
					kvp.Value.ControlValue = val;
					return;
				}
			}
		}

		public void SetControlValueByName(string name, string val)
		{
			foreach (KeyValuePair<Control, SettingsItem> kvp in m_settingsItemByControl)
			{
				if (kvp.Value.LabelText == name)
				{
					kvp.Value.ControlValue = val;
					return;
				}
			}
		}

		/// <summary>
		/// No effect when no registered item has this ID.
		/// </summary>
		public void SetControlEnabled(string id, bool enabled)
		{
			foreach (KeyValuePair<Control, SettingsItem> kvp in m_settingsItemByControl)
			{
				if (kvp.Value.ID == id)
				{
					if (kvp.Value.Control == null)
					{
						break;
					}
					kvp.Value.Control.Enabled = enabled;
					return;
				}
			}
		}

		public void SelectControl(string id)
		{
			foreach (KeyValuePair<Control, SettingsItem> kvp in m_settingsItemByControl)
			{
				if (kvp.Value.ID == id)
				{
					if (kvp.Value.Control == null)
					{
						break;
					}
					kvp.Value.Control.Select();
					return;
				}
			}
		}

		/// <summary>
		/// OK stays enabled only if every item with ObligateValue set has input: PasswordEdit via
		/// IsValidData, any other control via non-empty Text. It is re-evaluated only on text and
		/// password changes, not on combo box, check box or spin box changes.
		/// </summary>
		private void CheckButtonOK()
		{
			bool enableOK = true;
			foreach (SettingsItem si in m_settings)
			{
				if (si.ObligateValue)
				{
					if (si.Control.GetType() == typeof(PasswordEdit))
					{
						if (!((PasswordEdit)si.Control).IsValidData)
						{
							enableOK = false;
							break;
						}
					}
					else if (si.Control.Text.Length == 0)
					{
						enableOK = false;
						break;
					}
				}
			}

			m_buttonOK.Enabled = enableOK;
		}

		/// <summary>
		/// Changes from controls missing from the map produce no notification.
		/// </summary>
		private void SendEvent(object sender)
		{
			SettingsItem si = null;
			if (m_settingsItemByControl.TryGetValue((Control)sender, out si))
			{
				valueChanged?.Invoke(this, si);
				valueChangedAction?.Invoke(si);
			}
		}

		/// <summary>
		/// Without a closeDialog subscriber the form closes itself with OK.
		/// </summary>
		private void m_buttonOK_Click(object sender, EventArgs e)
		{
			if (closeDialog != null)
			{
				closeDialog(this, DialogResult.OK);
			}
			else
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void Control_TextChanged(object sender, EventArgs e)
		{
			CheckButtonOK();
			SendEvent(sender);
		}

		private void Control_SelectedIndexChanged(object sender, EventArgs e)
		{
			SendEvent(sender);
		}

		private void Control_CheckedChanged(object sender, EventArgs e)
		{
			SendEvent(sender);
		}

		private void Control_ValueChanged(object sender, EventArgs e)
		{
			SendEvent(sender);
		}

		private void PasswordEdit_passwordChanged(PasswordEdit sender)
		{
			CheckButtonOK();
			SendEvent(sender);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(EditMultipleValuesDialog));
			SuspendLayout();
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(282, 113);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "EditMultipleValuesDialog";
			StartPosition = FormStartPosition.CenterScreen;
			Text = "EditMultipleValuesDialog";
			ResumeLayout(false);
		}
	}

	/// <summary>
	/// One dialog row: an ID for lookup, a label, a control, and whether the OK button requires a
	/// value for it.
	/// </summary>
	public class SettingsItem
	{
		public string ID = "";
		public string LabelText = "";
		/// <summary>
		/// Defaults to true for the parameterless and DynControl constructors, but the
		/// four-argument constructor defaults it to false.
		/// </summary>
		public bool ObligateValue = true;
		public Control Control = null;
		public IDynControl DynControl = null;
		/// <summary>
		/// String form of the control's value for the five supported control types, matched by
		/// exact type; any other type or a null control reads as an empty string and ignores
		/// writes.
		/// </summary>
		public string ControlValue
		{
			// return string representation of the control-value, select items from ItemMaps as returned value (combobox)
			get
			{
				if (Control != null)
				{
					if (Control.GetType() == typeof(TextBox))
					{
						return ((TextBox)Control).Text;
					}
					else if (Control.GetType() == typeof(ComboBox))
					{
						// A combo box reports the selected item's Tag as a string, or an empty
						// string when nothing is selected or the Tag is null.
						return ((((ComboBox)Control).SelectedItem != null) && (((ComboBoxItem)((ComboBox)Control).SelectedItem).Tag != null)) ? ((ComboBoxItem)((ComboBox)Control).SelectedItem).Tag.ToString() : "";
					}
					else if (Control.GetType() == typeof(CheckBox))
					{
						// Check boxes read as "true" or "false".
						return ((CheckBox)Control).Checked.ToString().ToLower();
					}
					else if (Control.GetType() == typeof(NumericUpDown))
					{
						// Uses decimal.ToString, so the text follows the current culture, for
						// example "1,5" rather than "1.5" under a comma-decimal culture.
						return ((NumericUpDown)Control).Value.ToString();
					}
					else if (Control.GetType() == typeof(PasswordEdit))
					{
						return ((PasswordEdit)Control).Password;
					}
				}

				return "";
			}
			// set the control-value, select item from set string by combobox-items' tag
			set
			{
				if (Control != null)
				{
					if (Control.GetType() == typeof(TextBox))
					{
						((TextBox)Control).Text = value;
					}
					else if (Control.GetType() == typeof(ComboBox))
					{
						// check if the textvalue is contained in the itemmap (XML) and use it tp set the dropdown-index
						foreach (object item in ((ComboBox)Control).Items)
						{
							// Selects the first item whose Tag text equals the value; with no
							// match the current selection stays unchanged.
							if ((((ComboBoxItem)item).Tag != null) && (((ComboBoxItem)item).Tag.ToString() == value))
							{
								((ComboBox)Control).SelectedItem = item;
								break;
							}
						}
					}
					else if (Control.GetType() == typeof(CheckBox))
					{
						// Text that is not a boolean is ignored and the check state stays
						// unchanged.
						try
						{
							((CheckBox)Control).Checked = Convert.ToBoolean(value);
						}
						catch
						{
						}
					}
					else if (Control.GetType() == typeof(NumericUpDown))
					{
						// Unparsable text or a number outside Minimum..Maximum is swallowed,
						// leaving the previous value in place.
						try
						{
							((NumericUpDown)Control).Value = Convert.ToDecimal(value);
						}
						catch
						{
						}
					}
					else if (Control.GetType() == typeof(PasswordEdit))
					{
						((PasswordEdit)Control).Password = value;
					}
				}
			}
		}
		public SettingsItem() { }
		/// <summary>
		/// For caller-built lists; a null control here makes the dialog's layout step fail when it
		/// sets the control's width.
		/// </summary>
		public SettingsItem(string id, string labelText, Control control, bool obligateValue = false)
		{
			ID = id;
			LabelText = labelText;
			Control = control;
			ObligateValue = obligateValue;
		}
		/// <summary>
		/// Setting a DynControl makes the dialog place the control inside a panel without
		/// registering it for events or lookup.
		/// </summary>
		public SettingsItem(string id, string labelText, Control control, IDynControl dynControl)
		{
			ID = id;
			LabelText = labelText;
			Control = control;
			DynControl = dynControl;
		}
	}
}
