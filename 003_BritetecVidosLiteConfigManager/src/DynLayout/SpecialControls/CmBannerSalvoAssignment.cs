/*
 * Assigns a banner sequence to each configured line and position entry, or 0 for "None". Each
 * entry is shown as a row indexed from 0, and m_listMap records that row's "line,position" key so
 * a change can find the entry again. Each row's BannerSalvoID control gets a value map built from
 * the currently loaded salvo IDs. Values are read under two opcodes, and the assignment list is
 * written back as one byte array.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmBannerSalvoAssignment : CmBannerBase
	{
		protected static ClassInfo m_classInfo;

		protected override void OnValueChanged(IDynControl iDynControl)
		{
			// Until InitGUI has set m_guiInitialized, events are ignored, which covers the value
			// writes InitGUI itself makes.
			if(!m_guiInitialized)
				return;

			base.OnValueChanged(iDynControl);

			CmTarget target = ControlManagerTools.Parse(iDynControl);
			switch(target.Name) {
			case "BannerSalvoID":
				// The row index maps to its "line,position" key; for example, "1,0" looks up
				// GetSalvo(1, 0). A missing row, a malformed key, or an unmatched entry changes
				// nothing.
				SetValueChanged();
				string path;
				if(!m_listMap.TryGetValue(target.Index, out path))
					break;

				string[] parts = path.Split(',');
				if(parts.Length != 2)
					break;

				ConnectBannerSalvoItem csi = m_valueCollection.ConnectBannerSalvo.GetSalvo(GuardedConvert.ToUInt16(parts[0], 10), GuardedConvert.ToUInt16(parts[1], 10));
                if(csi != null)
                    csi.BannerSalvoIdentifier = GuardedConvert.ToUInt16(iDynControl.ValueString, 10);
                break;
			}
		}

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

		public static IDynControl CreateDynControl(Attributes a)
		{
			return new CmBannerSalvoAssignment();
		}

		public static IDynControl CreateDynControlParams()
		{
			return new CmBannerSalvoAssignment();
		}

        public static ClassInfo GetClassInfo()
        {
			if(m_classInfo == null) {
				m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmbannersalvoassignment");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = (ClassInfo.CreateControlDelegate)CreateDynControl;
                m_classInfo.createWebControl = (ClassInfo.CreateControlDelegate)CreateDynControl;
			}

			return m_classInfo;
        }

		public override void LoadValues()
		{
			// Both reads use index 0 and go through the base LoadValues.
			List<KeyValuePair<RcpPlus.OpCode, ushort>> opCodes = new List<KeyValuePair<RcpPlus.OpCode, ushort>>();
			opCodes.Add(new KeyValuePair<RcpPlus.OpCode, ushort>((RcpPlus.OpCode)0xE2460C30u, (ushort)0));
			opCodes.Add(new KeyValuePair<RcpPlus.OpCode, ushort>((RcpPlus.OpCode)0xE2400C30u, (ushort)0));
			LoadValues(opCodes);
		}

		public override void SaveValues()
		{
			// The whole assignment list is written as one byte array under a single opcode.
			m_reloadResourceView = true;
			List<RWValueContainer> values = new List<RWValueContainer>();
			values.Add(new RWValueContainer((RcpPlus.OpCode)0xE2400C31u, 0, m_valueCollection.ConnectBannerSalvo.GetByteArray(), RcppDataType.None));
            SaveValues(values);
        }

		protected override void OnValuesLoaded()
		{
			base.OnValuesLoaded();
			InitGUI();
		}

		protected override void InitGUI()
		{
			// m_listMap is rebuilt on every call, so its row indices always match the current
			// Items order.
			m_listMap.Clear();
			int index = 0;
			ValueMapCreator vmlPath = new ValueMapCreator();

			foreach(ConnectBannerSalvoItem item in m_valueCollection.ConnectBannerSalvo.Items) {
				vmlPath.Add(index.ToString());
				index++;
			}

            SuspendLayout();
            SetValmapControls(vmlPath.Create(1));

			// vml2 erstellen
			System.Text.StringBuilder vml2Builder = new System.Text.StringBuilder();
            // Builds the choice list with "None" as 0, followed by each salvo ID mapped to itself;
            // for example, salvos 2 and 5 give "0=None|2=2|5=5".
            vml2Builder.Append("0=" + tr("None"));
            foreach(ConfBannerSalvo item in m_valueCollection.Salvos.Items) {
                vml2Builder.Append("|");
                vml2Builder.Append(string.Format("{0}={0}", item.BannerIdentiefer));
			}

            index = 0;
			foreach(ConnectBannerSalvoItem item in m_valueCollection.ConnectBannerSalvo.Items) {
				GetSlave(ControlManagerTools.ComposeTarget(index, "Line")).ValueString = item.Line.ToString();
				// The numeric position is shown through the Position label table.
				GetSlave(ControlManagerTools.ComposeTarget(index, "Position")).ValueString = Position[item.Position];

                IDynControl derivedControl = GetSlave(ControlManagerTools.ComposeTarget(index, "BannerSalvoID"));
                derivedControl.SetAttribute("valuemap", vml2Builder.ToString());
                derivedControl.ValueString = item.BannerSalvoIdentifier.ToString();

				m_listMap.Add(index, string.Format("{0},{1}", item.Line, item.Position));
				index++;
			}

            ResumeLayout();
			m_guiInitialized = true;
		}

		/// <summary>
		/// These are display labels for positions 0, 1 and 2.
		/// </summary>
		private Dictionary<ushort, string> Position = new Dictionary<ushort, string>() { { 0, tr("Top") }, { 1, tr("Center") }, { 2, tr("Bottom") } };
		private Dictionary<int, string> m_listMap = new Dictionary<int, string>();
	}
}
