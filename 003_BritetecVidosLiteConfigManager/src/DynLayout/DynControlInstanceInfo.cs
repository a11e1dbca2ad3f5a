/*
 * Holds the state of one dynamically laid out control: its IDs, grid position, parent tab page,
 * protocol manager, label, config node and runtime attributes. Sync, IsDeviceProtected and the
 * Label getter fall back to other values when the parent, its resource view or an Ixdalin-style
 * control is missing. ToAbsoluteCID resolves relative CIDs against this control's AbsoluteCID.
 * SelectPage uses the parent tab page to activate a page of its tab control.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	/// <summary>
	/// Contains information about a dynamic control. 
	/// </summary>
	public class DynControlInstanceInfo
	{
		#region Fields

		IDynControl m_control;

		LogicDynTabPage m_iDynParentControl;

		IProtocolManager			m_protocolManager;
		Dictionary<Methods, ConfigXmlCsSrc> m_configXmlCsSrc;
		
		IDynTableLayoutPanel	m_tableLayoutPanel;

		private string m_id = "";
		private string m_controlID = "";

		/// <summary>
		/// Both start at -1 until a position is assigned.
		/// </summary>
		internal int Row = -1;
		internal int Col = -1;

		private string m_translationContext = "";

		#endregion

		#region properties

		public string ID
		{
			get { return m_id; }
			set { m_id= value; }
		}
		/// <summary>
		/// unique ID of the control. 
		/// </summary>
		public string ControlID
		{
			get { return m_controlID; }
			set { m_controlID= value; }
		}

		public IDynTableLayoutPanel TableLayoutPanel
		{
			get { return m_tableLayoutPanel; }
			set { m_tableLayoutPanel= value; }
		}

		public CellInfo Cell { get; set; }

		public ISynchronizeInvoke Sync
		{
			get
			{
				// With no parent, or a parent without its own Sync, the device manager's
				// synchronizing object is used instead.
				if(m_iDynParentControl == null || m_iDynParentControl.Sync == null)
				{
					return DeviceManager.SynchronizingObject;
				}
				else
				{
					return m_iDynParentControl.Sync;
				}
			}
		}

		private string m_labelText;
		
		public string Label
		{
			// A Ixdalin-style control owns the label. The stored text is used only otherwise.
			get
			{
				if(m_control != null && m_control.Control is IIxdalinControl)
				{
					return (m_control.Control as IIxdalinControl).Label;
				}
				else
					return m_labelText;
			}
			set
			{
				// The text is stored even when an Ixdalin-style control takes it, so the getter
				// still has a value if the control is not Ixdalin-style.
				m_labelText = value;
				if(m_control != null && m_control.Control is IIxdalinControl)
				{
					(m_control.Control as IIxdalinControl).Label = value;
				}
			}
		}

		public LogicDynTabPage IDynParentControl
		{
			get{ return m_iDynParentControl; }
			set{ m_iDynParentControl = value; }
		}

		public IProtocolManager ProtocolManager(string command=null)
		{
			// Resolved once and cached, so a command passed on later calls is ignored. The parent
			// and its resource view must be set before the first call.
			if(m_protocolManager==null)
			{
				m_protocolManager = m_iDynParentControl.IResourceView.ProtocolManagerCollection.GetProtocolManager(command!=null?command:m_id);
			}
				
			return m_protocolManager;
		}

		public Dictionary<Methods, ConfigXmlCsSrc> CsSrc
		{
			get{ return m_configXmlCsSrc;}
			set { m_configXmlCsSrc = value;}
		}

		public string TranslationContext
		{
			get { return m_translationContext;}
			set { m_translationContext=value; }
		}

		public string AbsoluteCID;
		public ControlFlags Flags;

		public ConfigXmlNode ConfigXmlNode;


		internal Dictionary<string, string> RuntimeAttributes = new Dictionary<string, string>();

		private int m_streamID;
		public int StreamID
		{
			get { return m_streamID; }
			set { m_streamID = value; }
		}

		public bool IsDeviceProtected
		{
			get
			{
				// Without a parent or resource view, the device counts as unprotected.
				if (IDynParentControl == null)
					return false;

				if (IDynParentControl.IResourceView == null)
					return false;

				return IDynParentControl.IResourceView.Protected;
			}
		}
		#endregion

		public DynControlInstanceInfo(IDynControl control)
		{
			m_control = control;
		}
		
		public string ToAbsoluteCID(string relCID)
		{
			return ToAbsoluteCID(AbsoluteCID, relCID);
		}

		/// <summary>
		/// Convert a relative CID to an absoute one.
		/// </summary>
		public static string ToAbsoluteCID(string absoluteParentCID, string relCID)
		{
			var parent  = absoluteParentCID;
			var current = relCID;

			// An empty string or "." resolves to the parent itself.
			if (current.Length == 0 || current == ".")
				return parent;

			// A leading slash marks an absolute CID, which is returned unchanged.
			if (current[0] == '/')
				return relCID;

			var index = parent.LastIndexOf('/');
			// A last parent segment starting with '.' is dropped first, so "/a/.b" becomes "/a".
			if (index >= 0 && index < parent.Length - 1 && parent[index + 1] == '.')
			{
				parent = parent.Substring(0, index);
			}

			// Each leading "../" removes one parent segment. For parent "/a/b/c" and "../../x",
			// the parent becomes "/a", giving "/a/x". The removal stops at the root, and a bare
			// "../" is not consumed because more than three characters are needed.
			while (current.Length > 3 && current[0] == '.' && current[1] == '.' && current[2] == '/')
			{
				current = current.Substring(3);
				index = parent.LastIndexOf('/');
				if (index <= 0)
					break;

				parent = parent.Substring(0, index);
			}

			return string.Join("/", parent, current);
		}

		public void SelectPage(string id)
		{
			if (IDynParentControl == null)
				return;

			var tab = IDynParentControl.DynTabControl;
			if (tab.ConfigXml == null || tab.ConfigXml.ConfigXmlPages == null)
				return;

			foreach (var page in tab.ConfigXml.ConfigXmlPages)
			{
				// A page matches by absolute CID, ID or name, and the first match wins.
				if (page.AbsoluteCID == id || page.ID == id || page.Name == id)
				{
					// The page CID is set before activation, which reads it.
					tab.SelectedPageAbsoluteCID = page.AbsoluteCID;
					tab.CreateActivateLastSelectedTabPage();
					break;
				}
			}
		}
	}
}
