/*
 * Turns RCP+ configuration values into trees of named display items for viewing and logging. A
 * static table, filled by Init, maps each ushort tag code to a parser delegate that reads a raw
 * byte array. Get with a tag code runs that parser, while Get with a type and object reads members
 * by reflection from a name table the object supplies. Each result is a list of ValueViewItem
 * nodes whose Nodes lists can nest further items, and Print walks such a tree into the log with
 * one more tab per level. Init must run before SupportTagCode or either Get, or the table is empty
 * and they report no support and return null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;

using OpCode = Britetec.RcpPlus.OpCode;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Holds only static members, so the parser table is shared by every caller in the process.
    /// </summary>
    public class RcppValueView
    {
        /// <summary>
        /// Keyed by the ushort tag code that RcpPlusValue.GetRcppTagCode derives from an OpCode,
        /// not by the OpCode itself, so Get and SupportTagCode must be given that same derived
        /// code.
        /// </summary>
        private static Dictionary<ushort, GetValueViewItemsDelegate> m_getValueViewItems =
            new Dictionary<ushort, GetValueViewItemsDelegate>();

        /// <summary>
        /// Registers one parser per supported tag. Dictionary.Add throws ArgumentException on a key
        /// already present, so Init can run only once per process, and two op codes yielding the
        /// same tag code would stop it partway through.
        /// </summary>
        public static void Init()
        {
            // Most entries bind a value class's static GetValueViewItems method directly to the
            // delegate.
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_ACCOUNT_SETTINGS), new GetValueViewItemsDelegate(ConfAccountSettings.GetValueViewItems));
            // This tag, like CONF_CLOUD_WATCH below, first wraps the bytes in a settings object
            // and lets the shared TaggedConfig renderer build the items from it.
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_ACCOUNT_SETTINGS2), new GetValueViewItemsDelegate(x => TaggedConfig.GetValueViewItems(new ConfAccountSettings2(x))));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_AVAILABLE_STORAGE_DEVICES), new GetValueViewItemsDelegate(StorageList.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_BULK_ENC_VIDEO_H264), new GetValueViewItemsDelegate(ConfVideoH264EncConfigBulk.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CG_DISCOVERY_DEVICE_LIST), new GetValueViewItemsDelegate(RcppDeviceIpAddress.GetValueViewItems));
            // The three stamp attribute tags share one parser, as do the alarm and motion record
            // profiles and the two linked-device discovery tags further down; only the key
            // differs.
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_STAMP_ATTR_1), new GetValueViewItemsDelegate(ConfStampAttr.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_STAMP_ATTR_2), new GetValueViewItemsDelegate(ConfStampAttr.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_STAMP_ATTR_3), new GetValueViewItemsDelegate(ConfStampAttr.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_NETWORK_SERVICES), new GetValueViewItemsDelegate(ConfNetworkServices.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_SNMP_USER_PROFILE), new GetValueViewItemsDelegate(ConfSnmpUserProfile.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_SD_CARD_LIFESPAN), new GetValueViewItemsDelegate(ConfSDCardLifeSpanStatus.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CLOUD_WATCH), new GetValueViewItemsDelegate(x => TaggedConfig.GetValueViewItems(new ConfCloudWatchSettings(x))));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_ISCSI_MULTIPATH_STATUS), new GetValueViewItemsDelegate(ConfIscsiMultipathState.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_DECODER_GROUP), new GetValueViewItemsDelegate(ConfDecoderGroup.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_KBD_CONNECTION_PARAMS), new GetValueViewItemsDelegate(ConfKbdConnectParams.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_KBD_CONFIG), new GetValueViewItemsDelegate(ConfKbdConfig.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_KBD_CONFIG_CAMERA_STR), new GetValueViewItemsDelegate(ConfKbdConfigCameraStr.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_KBD_CONFIG_MONITOR_STR), new GetValueViewItemsDelegate(ConfKbdConfigMonitorStr.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_KBD_CONFIG_SALVO_2), new GetValueViewItemsDelegate(ConfKbdConfigSalvo2.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_JPEG_STREAM_SETUP_OPTIONS), new GetValueViewItemsDelegate(ConfJpegStreamSetupOptionsVerbose.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_JPEG_STREAM_FRAME_RATES), new GetValueViewItemsDelegate(ConfJpegStreamFrameRates.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_HD_RECORD_HOLIDAYS), new GetValueViewItemsDelegate(HDRecordHolidays.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_ALARM_RECORD_PROFILE), new GetValueViewItemsDelegate(HDRecordProfiles.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_MOTION_RECORD_PROFILE), new GetValueViewItemsDelegate(HDRecordProfiles.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CAMERA_POSITION_CURRENT), new GetValueViewItemsDelegate(ConfCameraPosition.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CAMERA_POSITION_ORIENT), new GetValueViewItemsDelegate(ConfCameraOrientation.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CAMERA_SURROUNDING), new GetValueViewItemsDelegate(ConfCameraSurrounding.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CAMERA_POSITION_OPTIONS), new GetValueViewItemsDelegate(ConfCameraPositionOptions.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CERTIFICATE), new GetValueViewItemsDelegate(ConfCertificate.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CERT_OPTIONS), new GetValueViewItemsDelegate(ConfCertificateOptions.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CERT_COUNT), new GetValueViewItemsDelegate(ConfCertificateList.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CERT_USAGE_OPTIONS), new GetValueViewItemsDelegate(ConfCertificateUsageOptions.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CERT_USAGE), new GetValueViewItemsDelegate(ConfCertificateUsage.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CERT_TAG_COLLECTION), new GetValueViewItemsDelegate(ConfTagCollection.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CERT_REQUEST_OPTS), new GetValueViewItemsDelegate(ConfCertificateRequestOptions.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CERT_PROGRESS), new GetValueViewItemsDelegate(ConfCertificateRequestProgress.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_ADV_SETTINGS), new GetValueViewItemsDelegate(ConfAdvUserSettings.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_ADV_SETTINGS_LIST), new GetValueViewItemsDelegate(ConfAdvUserSettingsList.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_ADV_OPTIONS), new GetValueViewItemsDelegate(ConfAdvUserOptions.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CTRL_AUTH_MODE), new GetValueViewItemsDelegate(ConfUserAuthMode.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CONFIG_SEALING_STATUS), new GetValueViewItemsDelegate(ConfConfigSealingStatus.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_BITRATE_STATISTICS), new GetValueViewItemsDelegate(ConfBitrateStatistics.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CG_SOCKET_KNOCKER_STATUS), new GetValueViewItemsDelegate(ConfSocketKnockerStatus.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_STAMP), new GetValueViewItemsDelegate(ConfStamp.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_CAMERA_LOCATION_SCENE), new GetValueViewItemsDelegate(ConfGetEncDynSceneCtrlInfo.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_SST_DEVICE_LIST), new GetValueViewItemsDelegate(ConfStreamingGatewayDevices.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_DLC_DISCOVERY_STATUS), new GetValueViewItemsDelegate(ConfLinkedDeviceDiscover.GetValueViewItems));
            m_getValueViewItems.Add(RcpPlusValue.GetRcppTagCode(OpCode.CONF_DLC_DISCOVERY_MODE_STATUS), new GetValueViewItemsDelegate(ConfLinkedDeviceDiscover.GetValueViewItems));
        }

        /// <summary>
        /// True only for tags registered by Init; before Init has run every tag reports false.
        /// </summary>
        public static bool SupportTagCode(ushort tagCode)
        {
            return m_getValueViewItems.ContainsKey(tagCode);
        }

        /// <summary>
        /// Returns null both for a null value and for an unregistered tag, so a null result does
        /// not tell the caller which case occurred; otherwise it returns whatever the registered
        /// parser returns.
        /// </summary>
        public static List<ValueViewItem> Get(ushort tagCode, byte[] value)
        {
            if (value == null) { return null; }

            GetValueViewItemsDelegate gvvid = null;
            if (!m_getValueViewItems.TryGetValue(tagCode, out gvvid)) { return null; }
            return gvvid(value);
        }

        /// <summary>
        /// Builds a flat, one-level list from an object that implements IValueView. The cast throws
        /// InvalidCastException when o does not implement it; a null type, object or VVItems table
        /// yields null.
        /// </summary>
        public static List<ValueViewItem> Get(Type type, object o)
        {
            if ((type == null) || (o == null)) { return null; }

            // Each row of VVItems is a pair: column 0 is the display name and column 1 the member
            // name looked up on type. For example, a row {"Port", "TcpPort"} produces an item
            // named Port holding the current value of TcpPort.
            string[,] vvitems = ((IValueView)o).VVItems;
            if (vvitems == null) { return null; }

            List<ValueViewItem> items = new List<ValueViewItem>();
            for (int n = 0; n < vvitems.GetLength(0); n++)
            {
                // A public property is tried first, and a public field only when no public
                // property has that name; private members are not found by these name-only
                // lookups.
                PropertyInfo pi = type.GetProperty(vvitems[n, 1]);
                if (pi != null)
                {
                    // The null index argument reads a non-indexed property.
                    items.Add(new ValueViewItem(vvitems[n, 0], pi.GetValue(o, null)));
                }
                else
                {
                    // A row naming neither a public property nor a public field is skipped without
                    // error, so the list can hold fewer items than VVItems has rows.
                    FieldInfo fi = type.GetField(vvitems[n, 1]);
                    if (fi != null)
                    {
                        items.Add(new ValueViewItem(vvitems[n, 0], fi.GetValue(o)));
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Logs one line per item, depth first: each item, then its children indented by one more
        /// tab. For example, with tab set to one tab character, a root A with child B logs the tab
        /// plus A and its value, then two tabs plus B and its value.
        /// </summary>
        public static void Print(List<ValueViewItem> list, string tab)
        {
            if (list == null) { return; }

            foreach (ValueViewItem item in list)
            {
                string str = tab + item.Name;
                // A null Value drops the separator and the value, leaving only the indented name.
                if (item.Value != null) { str += "\t" + item.Value.ToString(); }
                CmLog.Log(str);
                if (item.Nodes != null)
                {
                    Print(item.Nodes, tab + "\t");
                }
            }
        }
    }

    /// <summary>
    /// Node of a value view tree; Nodes stays null for a leaf, and Print recurses only when it is
    /// set.
    /// </summary>
    public class ValueViewItem
    {
        public string Name = "";
        /// <summary>
        /// Starts non-null, so an item built with only a name still gets the tab separator when
        /// printed.
        /// </summary>
        public object Value = "";
        public List<ValueViewItem> Nodes;
        public bool Expand;

        public ValueViewItem() { }

        public ValueViewItem(string name)
        {
            Name = name;
        }

        public ValueViewItem(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
