/*
 * Reads license bitmaps from each targeted device and shows them in a dynamic layout. A control
 * registered under the key "License" gets a single license number, and controls registered for the
 * attribute "Licenses" get a list of number=name pairs. LoadValues requests one value per device,
 * choosing between two opcodes by software version. OnValuesLoaded fetches the values back with
 * the same choice through GetLicense and GetLicensesVm. Both getters decode the bytes the same way
 * and apply the optional "filter" attribute parsed in SetAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.RcppTools;

using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Components.CBSLicensing;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmLicenses : DynControlManager<object>
    {
        /// <summary>
        /// Read from devices whose SWVersionInt is at least 1587; older devices use
        /// LICENSE_STATUS_02 instead, and every read and fetch below applies the same threshold.
        /// </summary>
        private const Britetec.RcpPlus.OpCode VIP_LICENSE_LIST = (Britetec.RcpPlus.OpCode)0x0C4A0C30;
        private const Britetec.RcpPlus.OpCode LICENSE_STATUS_02 = (Britetec.RcpPlus.OpCode)0x09E00C30;

        private static ClassInfo m_classInfo = null;
        /// <summary>
        /// Builds the shared ClassInfo once; both its create delegates return a new CmLicenses from
        /// the given attributes.
        /// </summary>
        static public ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CmLicenses");
                m_classInfo.createControl = m_classInfo.createWebControl = 
                    delegate (Attributes a)
                    {
                        return new CmLicenses(a);
                    };
            }
            return m_classInfo;
        }
        /// <summary>
        /// Instances are only made through the delegate set up in GetClassInfo, so this static
        /// field is already set for any instance.
        /// </summary>
        public override ClassInfo ClassInfo { get { return m_classInfo; } }
        private CmLicenses(Attributes attributes)
        {
            foreach(KeyValuePair<string, string> attribute in attributes)
            {
                SetAttribute(attribute.Key, attribute.Value);
            }
        }
        /// <summary>
        /// Null means every license passes; an empty list, for example from filter="", lets none
        /// pass.
        /// </summary>
        List<int> m_filter;
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            switch (key)
            {
                case "filter":
                    // Splits on commas and drops entries that fail to parse. An entry of "-1" is
                    // dropped too, because -1 marks a failure. For example, "3,x,12" gives [3,
                    // 12].
                    m_filter = val.Split(",".ToCharArray()).Select<string, int>(i => 
                    {
                        int result;
                        if (!int.TryParse(i, out result))
                            return -1;
                        return result;
                    })
                    .Where(i => i != -1)
                    .ToList();
                    break;
            }
        }

        /// <summary>
        /// Decodes each device's bitmap and feeds every license that passes the filter into one
        /// Int32ValueContainer. It returns that container's value as text and reports its
        /// MultipleValue flag through the out parameter.
        /// </summary>
        string GetLicense(out bool multiple)
        {
            Int32ValueContainer vc = new Int32ValueContainer();
            foreach (Resources.Devices.IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue rcpPlusValue;
                if (device.SWVersionInt >= 1587)
                {
                    rcpPlusValue = device.GetDeviceValue(VIP_LICENSE_LIST);
                }
                else
                    rcpPlusValue = device.GetDeviceValue(LICENSE_STATUS_02);
                // A device whose value is missing or empty adds nothing.
                if (rcpPlusValue != null)
                {
                    byte[] rcpValue = rcpPlusValue.GetByteArray(0);
                    if (rcpValue != null && rcpValue.Length > 0)
                    {
                        // i counts bytes from the end, so i=0 is the last byte; the loop stops at
                        // Length-2, so rcpValue[0] is never examined.
                        for (int i = 0; i < rcpValue.Length - 1; i++)
                        {
                            if (i < 4 || i > 7) //filter out known but inactive licenses
                                if (i != 31)
                                {
                                    // Skipping offsets 4 to 7 and 31 leaves out licenses 32 to 63
                                    // and 248 to 255.
                                    int b = rcpValue[rcpValue.Length - 1 - i];
                                    for (int j = 0; j < 8; j++)
                                    {
                                        // Tests bit j. For example, b=0x05 sets bits 0 and 2.
                                        if ((b & (int)Math.Pow(2, j)) > 0)
                                        {
                                            // Offset i=1 with bit j=3 gives license 11.
                                            int license = i * 8 + j;
                                            if ((m_filter == null) || m_filter.Contains(license))
                                            {
                                                // Every matching license from every device is
                                                // assigned in turn.
                                                vc.Value = license;
                                            }
                                        }
                                    }
                                }
                        }
                    }
                }
            }
            multiple = vc.MultipleValue;
            return vc.Value.ToString();
        }
        /// <summary>
        /// Collects each distinct license across all devices and joins them into one string. For
        /// example, licenses 0 and 9 with no hardcoded names give "0=Option 0, 9=Option 9".
        /// </summary>
        string GetLicensesVm()
        {
            Dictionary<int, string> licensesDict = new Dictionary<int, string>();
            foreach (Resources.Devices.IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue rcpPlusValue;
                if (device.SWVersionInt >= 1587)
                    rcpPlusValue = device.GetDeviceValue(VIP_LICENSE_LIST);
                else
                    rcpPlusValue = device.GetDeviceValue(LICENSE_STATUS_02); 
                if (rcpPlusValue != null)
                {
                    byte[] rcpValue = rcpPlusValue.GetByteArray(0);
                    if (rcpValue != null && rcpValue.Length > 0)
                    {
                        for (int i = 0; i < rcpValue.Length - 1; i++)
                        {
                            if (i < 4 || i > 7) //filter out known but inactive licenses
                                if (i != 31)
                                {
                                    int b = rcpValue[rcpValue.Length - 1 - i];
                                    for (int j = 0; j < 8; j++)
                                    {
                                        if ((b & (int)Math.Pow(2, j)) > 0)
                                        {
                                            int license = i * 8 + j;
                                            if ((m_filter == null) || m_filter.Contains(license))
                                            {
                                                // A license reported by several devices is named and
                                                // added only once.
                                                if (!licensesDict.ContainsKey(license))
                                                {
                                                    string name = CBSLicensing.GetLicenseNameHardcoded(license);
                                                    if (string.IsNullOrEmpty(name))
                                                        name = string.Format("Option {0}", license);
                                                    licensesDict.Add(license, name);
                                                }

                                            }
                                        }
                                    }
                                }
                        }
                    }
                }
            }
            StringBuilder licensesBuilder = new StringBuilder();
            foreach (var item in licensesDict)
            {
                // The separator goes only between entries, so no licenses give an empty string.
                if (licensesBuilder.Length > 0)
                    licensesBuilder.Append(", ");
                licensesBuilder.AppendFormat("{0}={1}", item.Key, item.Value);
            }
            return licensesBuilder.ToString();
        }

        /// <summary>
        /// Pushes the decoded licenses into the registered controls and attributes after the base
        /// handling has run.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            base.OnValuesLoaded();
            foreach (KeyValuePair<string, IDynControl> d in m_registeredControlsByKey)
            {
                switch (d.Key)
                {
                    case "License":
                        bool multiple;
                        string license = GetLicense(out multiple);
                        // With multiple values the control is only flagged and ValueString stays
                        // unset.
                        if (multiple)
                            d.Value.MultipleValue = multiple;
                        else
                            d.Value.ValueString = license;
                        // The control is made read-only in both cases.
                        d.Value.ReadOnly = true;
                        break;
                }
            }

            foreach (KeyValuePair<string, List<AttributeInfo>> keyAttr in m_registredAttibutesByKey)
            {
                switch (keyAttr.Key)
                {
                    case "Licenses":
                        string license = GetLicensesVm();
                        foreach (AttributeInfo ai in keyAttr.Value)
                        {
                            // Every control registered under "Licenses" receives the same joined
                            // string under its own attribute name.
                            ai.TargetIDynControl.SetAttribute(ai.AttributeName, license);
                        }
                        break;
                }
            }
        }

        public override void LoadValues()
        {
            // RequestCount is set to the device count, matching the single read issued per device
            // below.
            RequestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count();
            foreach (Resources.Devices.IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                // Must choose the same opcode as GetLicense and GetLicensesVm, or their
                // GetDeviceValue call would ask for a value that was never read.
                if (device.SWVersionInt >= 1587)
                    device.ReadDeviceValue(VIP_LICENSE_LIST, 0, GetValueOptions(null));
                else
                    device.ReadDeviceValue(LICENSE_STATUS_02, 0, GetValueOptions(null));
            }
        }
    }
}
