/*
 * Builds the option lists for a video input format editor from each selected device's raw
 * settings: which resolutions, value maps and frame rates are allowed. Get decodes the format ID
 * from every target's byte array through GetValue, then looks up resolutions or value maps via
 * DynLayoutTools, or builds a frame rate list with CreateFPSMap. When targets hold different
 * format IDs, only the entries common to all of them are kept. GetValue in turn answers two
 * computed fields by calling Get, so both methods depend on each other's key handling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Collections;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.EncoderStreams
{
    /// <summary>
    /// Dynamic struct control that adds computed keys on top of the struct values held by the base
    /// class; it is registered under the name dynvideoinputformat.
    /// </summary>
    public class DynVideoInputFormat : DynStructControl
    {
        #region Predefined Keywords
        // (all must be uppercase !!!!)
        protected const string Format = "FORMAT";
        #endregion

        /// <summary>
        /// Translates text in the DynVideoInputFormat context; CreateFPSMap uses it for the frame
        /// rate label format.
        /// </summary>
        public static string tr(string text)
        {
            return Britetec.Translator.Translate("DynVideoInputFormat", text);
        }

        /// <summary>
        /// Created lazily by GetClassInfo and shared by every instance; the same factory serves
        /// both the desktop and the web control.
        /// </summary>
        private static ClassInfo m_classInfo = null;
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynVideoInputFormat();
        }
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("dynvideoinputformat");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        /// <summary>
        /// Builds a "|"-separated list of frame rate entries that every given base rate supports.
        /// For example, [25000, 30000] gives 5 to 25 for the first rate; the second adds 30000=30,
        /// which the intersection drops, leaving five entries. An empty list returns "".
        /// </summary>
        public static string CreateFPSMap(List<int> baseFrameRate)
        {
            List<string> intersection = null;
            foreach (int fps in baseFrameRate)
            {
                List<string> lstFPS = new List<string>();
                int frameRate = fps;
                // A base rate of 0 is treated as 30000, so it gets the full list up to 30000=30.
                if (frameRate == 0)
                    frameRate = 30000;
                if (frameRate == 8333)
                {
                    lstFPS.Add("1000=1");
                    lstFPS.Add("4000=4");
                    lstFPS.Add("6000=6");
                    lstFPS.Add("8333=8");
                }
                else if(frameRate==12000 || frameRate==12500)
                {
                    lstFPS.Add("3000=3");
                    lstFPS.Add("6000=6");

                    if (frameRate == 12000)
                        lstFPS.Add("12000=12");
                    if (frameRate == 12500)
                        lstFPS.Add("12500=12.5");

                }
                else if (frameRate == 9000)
                {
                    lstFPS.Add("1000=1");
                    lstFPS.Add("2000=2");
                    lstFPS.Add("4500=4.5");
                    lstFPS.Add("9000=9");
                }
                else
                {
                    if (frameRate >= 5000)
                        lstFPS.Add("5000=5");
                    if (frameRate >= 10000)
                        lstFPS.Add("10000=10");
                    if (frameRate >= 15000)
                        lstFPS.Add("15000=15");
                    if (frameRate >= 20000)
                        lstFPS.Add("20000=20");
                    if (frameRate >= 25000)
                        lstFPS.Add("25000=25");


                    // The threshold sits just below 30000, so a rate such as 29970 still gets the
                    // 30000=30 entry.
                    if (frameRate >= 29900)
                        lstFPS.Add("30000=30");
                    // At most one high entry is added: 60000 and above gets 60 only, 50000 to
                    // 59999 gets 50 only.
                    if (frameRate >= 60000)
                    {
                        lstFPS.Add("60000=60");
                    }
                    else if (frameRate >= 50000)
                    {
                        lstFPS.Add("50000=50");
                    }
                }
                // The first rate seeds the intersection; every later rate can only remove entries,
                // so the order follows the first rate's list.
                if (intersection == null)
                {
                    intersection = new List<string>(lstFPS);
                    continue;
                }


				// Entries are collected first and removed afterwards, because removing from a list
				// while enumerating it throws.
				List<string> toDel = new List<string>();
                foreach (string s in intersection)
                {
                    if (!lstFPS.Contains(s))
                    {
                        toDel.Add(s);
                    }
                }

                foreach (string d in toDel)
                {
                    intersection.Remove(d);
                }
            }

            if (intersection == null)
                return "";

            StringBuilder sb = new StringBuilder();
            // Each entry, such as "5000=5", is passed as {0} into the translated format string.
            string msg = tr("{0} ips");
            foreach (string s in intersection)
            {
                
                if (sb.Length > 0)
                    sb.Append("|");

                sb.Append(string.Format(msg, s));
            }

            return sb.ToString();

        }

        /// <summary>
        /// Answers the two computed fields itself and leaves all other fields to the base decoder;
        /// an array shorter than 4 bytes yields no value.
        /// </summary>
        protected override bool GetValue(byte[] arr, StructInfo structInfo, int siStartOffset, ref string val)
        {
            if (arr == null || arr.Length < 4)
                return false;

            // Goes through the override of Get with the value map prefix, which strips it and
            // looks up the FORMAT field.
            if (structInfo.CID == "valuemapImgSize")
            {
                val = Get("0x0B10_vf_ValueMap_FORMAT")?.ToString();
                return true;
            }

            if(structInfo.CID == "formatVisible")
            {
                int format = 0;
                bool visible = false;
                // If FORMAT cannot be read or parsed, visible stays false and "False" is returned.
                if(int.TryParse(Get(Format)?.ToString(),out format))
                {
                    visible = format != (int)Voip.IxdalinCam.VideoFormatID.VIDO_OFF && format != (int)Voip.IxdalinCam.VideoFormatID.VIDO_OFF_BLACK; 
                }
                val = visible.ToString();
                return true;
            }

            return base.GetValue(arr, structInfo, siStartOffset, ref val);
        }

        /// <summary>
        /// Keys starting with vidoModesIntersection_, fpsIntersection_ or 0x0B10_vf_ValueMap_ are
        /// computed here; any key without one of them goes to the base lookup. An empty key returns
        /// null.
        /// </summary>
        public override object Get(string key)
        {
            if (key.Length == 0)
                return null;

            bool isIntersection = false;
            bool isFPS = false;
            bool isValueMap = false;

            string sIntersectionKeyword = "vidoModesIntersection_";
            string sFPSKeyword = "fpsIntersection_";
            string sValueMapKeyword = "0x0B10_vf_ValueMap_";

            if (!key.Contains(sIntersectionKeyword) && !key.Contains(sFPSKeyword) && !key.Contains(sValueMapKeyword))
                return base.Get(key);

            if (key.StartsWith(sIntersectionKeyword))
            {
                isIntersection = true;
                key = key.Substring(sIntersectionKeyword.Length, key.Length - sIntersectionKeyword.Length);
            }
            if (key.StartsWith(sFPSKeyword))
            {
                isFPS = true;
                key = key.Substring(sFPSKeyword.Length, key.Length - sFPSKeyword.Length);
            }
            if(key.StartsWith(sValueMapKeyword))
            {
                isValueMap = true;
                key = key.Substring(sValueMapKeyword.Length, key.Length - sValueMapKeyword.Length);
            }

            // After the prefix is stripped, the rest must name a known struct field, or null is
            // returned.
            if (!m_structInfoByKey.ContainsKey(key))
                return null;

            StructInfo structInfo = m_structInfoByKey[key];

            // The string container is not used below; the Int32 container gathers the format ID
            // from each target, and its MultipleValue and ValuesList are read afterwards.
            StringValueContainer valueSelectorVidoFormat = new StringValueContainer();
            Int32ValueContainer valueSelectorVidoMode = new Int32ValueContainer();
            // Targets with no data are skipped, and so is a value that does not parse as an
            // integer.
            foreach (KeyValuePair<string, byte[]> pair in m_valueByTarget)
            {
                byte[] arr = pair.Value;
                if (arr == null || arr.Length == 0)
                    continue;

                string val = "";
                int value;
                if (GetValue(arr, structInfo, 0, ref val) && Int32.TryParse(val, out value))
                {
                    valueSelectorVidoMode.Value = value;
                }
                
            }

            string strInfo = "";
            // With one format ID it is looked up directly. With several, each result is split on
            // "|" and reduced to the entries common to all, keeping the first list's order.
            if (isIntersection || isValueMap)
            {
                ArrayList arDevices = Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();
                if (!valueSelectorVidoMode.MultipleValue)
                {
                    byte idVideoFormat = (byte)valueSelectorVidoMode.Value;
                    if (isIntersection)
                        strInfo = DynLayoutTools.GetVideoResolutionsFromVideoFormat(arDevices, idVideoFormat);
                    else
                        strInfo = DynLayoutTools.GetValueMapFormatFromVideoFormat(arDevices, idVideoFormat);
                }
                else
                {
                    List<string> intersection = null;
                    foreach (int vfID in valueSelectorVidoMode.ValuesList)
                    {
                        byte idVideoFormat = (byte)vfID;

                        string videoResolutions = "";
                        if (isIntersection)
                            videoResolutions = DynLayoutTools.GetVideoResolutionsFromVideoFormat(arDevices, idVideoFormat);
                        else
                            videoResolutions = DynLayoutTools.GetValueMapFormatFromVideoFormat(arDevices, idVideoFormat);

                        List<string> list = new List<string>(videoResolutions.Split('|'));

                        if (intersection == null)
                        {
                            intersection = new List<string>(list);
                            continue;
                        }

                        List<string> toDel = new List<string>();
                        foreach (string s in intersection)
                        {
                            if (!list.Contains(s))
                            {
                                toDel.Add(s);
                            }
                        }

                        foreach (string d in toDel)
                        {
                            intersection.Remove(d);
                        }
                    }
                    if(intersection.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (string s in intersection)
                        {
                            if (sb.Length > 0)
                                sb.Append("|");
                            sb.Append(s);
                        }

                        strInfo = sb.ToString();
                    }
                }
            }
            // The frame rate list is built from every format ID collected, whether one or several.
            if (isFPS)
            {
                strInfo = CreateFPSMap(valueSelectorVidoMode.ValuesList);
                
            }
            // An empty result is returned as null rather than "".
            if (string.IsNullOrEmpty(strInfo))
                return null;
            return strInfo;
        }
    }
}
