/*
 * WebDynTabPage builds a page of dynamic controls for the web config type from a page's XML nodes,
 * recursing into groups. Its restart and unsaved-changes checks return false, and its
 * settings-error hook is empty. It records each control's "tlplocation" so an unlabeled control
 * can take the label of the node registered at column 0. ControlManagerTools parses and composes
 * the "cm:<controlCID>:<key>" ids used by control managers, where a key often has the form
 * "<index>.<name>". CmTarget holds a parsed key and name.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using static Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutTools;
using Sanford.Threading;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class WebDynTabPage : LogicDynTabPage
	{
		public static string tr(string text)
		{
			return Translator.Translate("DynTabPage", text);
		}

		/// <summary>
		/// Class name of the table layout panel, compared with a node's "control" attribute.
		/// </summary>
		public static string s_tableLayoutControlName = TableLayoutPanel<DynTableLayoutPanelControl>.GetClassInfo().Name;
		/// <summary>
		/// Exposed through Sync as this page's ISynchronizeInvoke.
		/// </summary>
		private DelegateQueue m_sync;
		/// <summary>
		/// Maps each table-layout location to the first node registered there. Access is guarded by
		/// locking the dictionary itself.
		/// </summary>
		private Dictionary<TLP, ConfigXmlNode> m_tlp = new Dictionary<TLP, ConfigXmlNode>();

		public WebDynTabPage(IDynTabControl dynTabControl, ConfigXmlPage configXmlPage, ConfigXmlPageGroups pageGroups, DelegateQueue sync) : base(dynTabControl, configXmlPage)
		{
			m_sync = sync;
		}

		public override ConfigType ConfigType { get { return ConfigType.Web; } }
		public override ISynchronizeInvoke Sync { get { return m_sync; } }
		
		/// <summary>
		/// Reports that no restart is needed.
		/// </summary>
		internal override bool RestartOfDevicesRequired()
		{
			var text = FormsDynTabPage.InfoText.NeedReboot;
			return false;
		}

		/// <summary>
		/// Returns false, so no save prompt comes from this page.
		/// </summary>
		protected override bool PageContainsUnsavedChanges(string Text, string Warn = "")
		{
			var questionAary = FormsDynTabPage.InfoText.UnsavedChanges + " " + Text + '\n' + FormsDynTabPage.InfoText.DoYouWantToSave;
			return false;
		}

		protected override void ErrorInSettings(string text)
		{
		}

		/// <summary>
		/// Locations whose parsed CID is null are ignored, and a repeated location keeps its first
		/// node. A control with no label outside column 0 takes the translated label of the node
		/// registered with Column 0, if that node has one. This works only when the column-0 node
		/// was registered earlier.
		/// </summary>
		private void RegisterTLP(string tlps, ConfigXmlNode element, IDynControl idcElement)
		{
			TLP tlp = new TLP(tlps);
			if (tlp.CID == null)
			{
				return;
			}
			lock (m_tlp)
			{
				if (!m_tlp.ContainsKey(tlp))
				{
					m_tlp.Add(tlp, element);
				}

				//propagate label text from column 0
				if (string.IsNullOrEmpty(idcElement.Info.Label) && tlp.Column != 0)
				{
					TLP tlp0 = tlp;
					tlp0.Column = 0;
					ConfigXmlNode headerElement = null;
					if (m_tlp.TryGetValue(tlp0, out headerElement) && headerElement != null && !string.IsNullOrEmpty(headerElement.Label))
					{
						idcElement.Info.Label = tr(Name, headerElement.Label);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when creation is not allowed, when a table layout has no child nodes, or
		/// when the factory returns nothing. Otherwise the control is created, its location
		/// registered and its setup finished. Children are then created recursively if requested,
		/// unless the control implements IDynControlFactory; such controls build their content
		/// through Factory().
		/// </summary>
		public override IDynControl CreateControl(ConfigXmlNode element, IDynControlGroup groupBox, ref bool dragDropEnabled, bool createChildControls = false)
		{
			Create createState = CheckIfCanCreateControl(element, groupBox);
			if (createState == Create.NotAllowed)
			{
				return null;
			}
			// The recursive calls for child nodes re-enter this lock on the same thread, which
			// Monitor allows.
			lock (m_lock)
			{
				string controlAttributeValue;
				if (element.Attributes.TryGetValue("control", out controlAttributeValue) && controlAttributeValue == s_tableLayoutControlName)
				{
					// skip creation of the Table Layout controls with no child controls
					if (element.ConfigXmlChildNodes.Count == 0)
						return null;
				}

				IDynControl idcElement = DynControlFactory.Create(element, this, groupBox);
				if (idcElement == null)
				{
					return null;
				}

				string tlps;
				if (element.Attributes.TryGetValue("tlplocation", out tlps))
				{
					RegisterTLP(tlps, element, idcElement);
				}

				FinishControlInit(element, idcElement, groupBox, ref dragDropEnabled, createState);

				if (createChildControls && idcElement is IDynControlGroup && element.ConfigXmlChildNodes != null && element.ConfigXmlChildNodes.Count > 0)
				{
					// create child controls (if container can't contain child nodes do not create them)
					if (!(idcElement is IDynControlFactory))
					{
						foreach (var child in element.ConfigXmlChildNodes)
						{
							CreateControl(child, idcElement as IDynControlGroup, ref dragDropEnabled, createChildControls);
						}
					}
				}
				(idcElement as IDynControlFactory)?.Factory();

				return idcElement;
			}
		}


		/// <summary>
		/// When a group with the same AbsoluteCID already exists, the clash is written to the
		/// output dialog and null is returned with canAdd false.
		/// </summary>
		protected override IDynControlGroup CreateGroupDynControl(ConfigXmlNode groupXML, out bool canAdd)
		{
			canAdd = true;
			var IDynGroup = DynControlFactory.Create(groupXML, this, null) as IDynControlGroup;
			if (ControlGroup(groupXML.AbsoluteCID) != null)
			{
				OutputDialog.AppendTextLine("Group name already exists: " + groupXML.Label);
				canAdd = false;
				return null;
			}
			return IDynGroup;
		}
		
		/// <summary>
		/// Each top-level node gets its own drag-drop flag, with child creation turned on.
		/// </summary>
		protected override void CreateControls(IDynControlGroup idcGroupBox, ConfigXmlNode group)
		{
			foreach (ConfigXmlNode element in group.ConfigXmlChildNodes)
			{
				var dragDropEnabled = false;
				CreateControl(element, idcGroupBox, ref dragDropEnabled, true);
			}
		}

		/// <summary>
		/// Clearing the locations keeps a rebuilt page from taking labels from earlier nodes.
		/// </summary>
		protected override void Cleanup()
		{
			base.Cleanup();
			lock (m_tlp)
			{
				m_tlp.Clear();
			}
		}	
	}

	public class ControlManagerTools
	{
		/// <summary>
		/// Characters that GetSafeKey turns into underscores.
		/// </summary>
		static char[] charsToReplace = { '.',':','<', '>', '&', '"',' ','|' };

		/// <summary>
		/// Takes the text between "cm:" and the next colon of cmString (the control's own ID by
		/// default) and resolves it against the parent control. E.g. "cm:grp:1.port" resolves
		/// "grp". Returns an empty string when either marker is missing.
		/// </summary>
		public static string GetCmAbsoluteCID(IDynControl control, string cmString = null)
		{
			if (cmString == null)
			{
				cmString = control.Info.ID;
			}

			int index = cmString.IndexOf("cm:");
			if (index < 0)
			{
				return "";
			}
			var cmPart = cmString.Substring(index + 3);
			index = cmPart.IndexOf(":");
			if (index < 0)
			{
				return "";
			}

			var controlCID = cmPart.Substring(0, index);
			return control.ParentControl.Info.ToAbsoluteCID(controlCID);
		}

		/// <summary>
		/// The command must split into exactly three colon parts starting with "cm". When
		/// controlCID is shorter than the absolute CID, its length plus one separator is cut from
		/// the end, e.g. 9 and 3 characters keep the first 5. parts[1] is then resolved from there.
		/// Otherwise parts[1] is resolved as "../" against the absolute CID.
		/// </summary>
		public static string GetCmAbsoluteCID(string controlAbsoluteCID, string controlCommand, string controlCID = null)
		{
			var parts = controlCommand.Split(new char[] { ':'});
			if (parts.Length != 3 || parts[0] != "cm")
			{
				return "";
			}

			if (controlCID != null && controlCID.Length < controlAbsoluteCID.Length)
			{
				controlAbsoluteCID = controlAbsoluteCID.Substring(0, controlAbsoluteCID.Length - controlCID.Length - 1);
				return DynControlInstanceInfo.ToAbsoluteCID(controlAbsoluteCID, parts[1]);
			}
			return DynControlInstanceInfo.ToAbsoluteCID(controlAbsoluteCID, "../" + parts[1]);
		}

		/// <summary>
		/// Returns everything after the second colon that follows "cm:", e.g. "cm:grp:2.port" gives
		/// "2.port". Returns an empty string when the pattern is absent.
		/// </summary>
		public static string GetTarget(string id)
		{
			int index = id.IndexOf("cm:");
			if (index < 0)
			{
				return "";
			}
			var cmPart = id.Substring(index + 3);
			index = cmPart.IndexOf(":");
			if (index < 0)
			{
				return "";
			}

			var key = cmPart.Substring(index + 1);
			return key;
		}

		/// <summary>
		/// "2.port" gives "port". A key without a dot is returned whole.
		/// </summary>
		public static string GetName(string key)
		{
			var k = key.IndexOf('.');
			if (k >= 0)
			{
				return key.Substring(k+1);
			}
			else
			{
				return key;
			}
		}

		/// <summary>
		/// "12.port" gives 12. A target shorter than four characters, or one without a dot, gives
		/// -1.
		/// </summary>
		public static int GetIndex(string target)
		{
			if (target.Length < 4)
			{
				return -1;
			}
			int key = target.IndexOf('.');
			if (key < 0)
			{
				return -1;
			}
				 
			return target.Substring(0, key).ToInt32();
		}

		/// <summary>
		/// E.g. "a.b c" becomes "a_b_c".
		/// </summary>
		public static string GetSafeKey(string text)
		{
			string result = text;
			foreach (var c in charsToReplace)
			{
				result = result.Replace(c, '_');
			}
			return result;
		}

		/// <summary>
		/// (2, "port") gives "2.port", the form GetIndex and GetName split apart.
		/// </summary>
		public static string ComposeTarget(int key, string name)
		{
			return string.Format("{0}.{1}", key, name);
		}
		public static string ComposeTarget(string key, string name)
		{
			return string.Format("{0}.{1}", key, name);
		}

		public static CmTarget Parse(IDynControl idc)
		{
			return Parse(GetTarget(idc.Info.ID));
		}

		/// <summary>
		/// One part sets only Name, and two parts set Key and Name. With more parts, both stay
		/// empty.
		/// </summary>
		public static CmTarget Parse(string target)
		{
			CmTarget result = new CmTarget();
			var parts = target.Split(new char[] { '.' });
			if (parts.Length == 1)
			{
				result.Name = parts[0];
			}
			if (parts.Length == 2)
			{
				result.Key = parts[0];
				result.Name = parts[1];
			}
			return result;
		}

		/// <summary>
		/// parse cm:deviceGroup:key.name to deviceGroup, key
		/// </summary>
		public static bool ParseID(string id, ref string controlName, ref string key)
		{
			// Unlike GetTarget, this also returns the part between the colons. Both refs keep
			// their incoming values when false is returned.
			int index = id.IndexOf("cm:");
			if (index < 0)
			{
				return false;
			}
			var cmPart = id.Substring(index + 3);
			index = cmPart.IndexOf(":");
			if (index < 0)
			{
				return false;
			}

			controlName = cmPart.Substring(0, index);
			key = cmPart.Substring(index + 1);
			return true;
		}
	}


	public class CmTarget
	{
		public string Key = string.Empty;
		public string Name = string.Empty;
		/// <summary>
		/// Key is parsed again on every read.
		/// </summary>
		public int Index { get { return this.Key.ToInt32(); } }
	}
}
