using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DeviceAccess
{
    /// <summary>
    /// Represents one input of a device together with its group, a permission string, visibility
    /// and display names. Entries can be written as XML elements and parsed back into a dictionary
    /// keyed by device, input and group. A numeric sort key built from the device's IP address and
    /// input number drives CompareTo, so sorting orders entries by address, then by input.
    /// </summary>
    public class DAInput : IComparable
    {
        public int Id;
        public string DeviceId = "";
        public string UrlID = "";
        public int Input;
        /// <summary>
        /// The default permission is 32 characters, each '1'. The constructor that takes a
        /// permission replaces it as given.
        /// </summary>
        public string Permission = "11111111111111111111111111111111";
        public bool Visible = true;
        public string DeviceName = "";
        public string InputName = "";
        public string GroupName = "";
        /// <summary>
        /// Computed once in the constructors by SetCompareVal. Later changes to DeviceId or Input
        /// do not update it.
        /// </summary>
        public UInt64 CompareVal;


        public string IpInput
        {
            get
            {
                return DeviceId + "_" + Input.ToString();
            }
        }

        public string IpInputGroup
        {
            get
            {
                // The dictionary key used by GetInputs. For example, DeviceId "d", Input 2 and
                // group "G" give "d_2_G", so the same input in two groups yields two entries.
                return DeviceId + "_" + Input.ToString() + "_" + GroupName;
            }
        }




        public DAInput(int id, string deviceId, int input, string groupName, string urlID)
        {
            Id = id;
            DeviceId = deviceId;
            Input = input;
            GroupName = groupName;
            UrlID = urlID;
            SetCompareVal();
        }

        public DAInput(int id, string deviceId, int input, bool visible, string permission, string groupName, string urlID)
        {
            Id = id;
            DeviceId = deviceId;
            Input = input;
            Visible = visible;
            Permission = permission;
            GroupName = groupName;
            UrlID = urlID;
            SetCompareVal();
        }

        private void SetCompareVal()
        {
            CompareVal = 0;
            Britetec.VidosLite.ConfigManager.RcppTools.Url rcppDeviceId = new Britetec.VidosLite.ConfigManager.RcppTools.Url(DeviceId);


            // With no IP address the value stays 0, so such entries sort before all addressed
            // ones. A non-empty string that is not an address makes IPAddress.Parse throw
            // FormatException.
            if (rcppDeviceId.IpAddress != "")
            {
                var tmp = IPAddress.Parse(rcppDeviceId.IpAddress);


                var data = tmp.GetAddressBytes();
                // Each byte is ORed in and then shifted by 8. A 16-byte IPv6 address is longer
                // than the 64 bits, so its first bytes shift out and only the later bytes count.
                for (int i = 0; i < data.Length; i++)
                {
                    CompareVal |= (uint) data[i];
                    CompareVal <<= 8;
                }
                CompareVal <<= 8;
                CompareVal |= (uint) Input;
            }
        }


        public string GetDBStringCamera()
        {
            return GetDBString("camera");
        }
        public string GetDBStringDigitalInput()
        {
            return GetDBString("digitalinput");
        }

        public string GetDBStringRelay()
        {
            return GetDBString("relay");
        }

        /// <summary>
        /// Writes one element named by mainNodeName. Group and input name pass through
        /// RemoveEvilChars with the characters listed. Id, DeviceId and Permission are written
        /// unchanged. Visible becomes "True" or "False", which getBool reads back.
        /// </summary>
        private string GetDBString(string mainNodeName)
        {
            string xml = "";
            xml += "<" + mainNodeName + " id=\"" + Id.ToString() + "\" ip=\"" + DeviceId + "\" group=\"" + XmlStringValueController.RemoveEvilChars(GroupName, "<>|&\"") + "\" input=\"" + Input.ToString() + "\" visible=\"" + Visible.ToString() + "\">";
            xml += "<privilege>" + Permission + "</privilege>";
            xml += "<inputname>" + XmlStringValueController.RemoveEvilChars(InputName, "<>|&\"") + "</inputname>";
            xml += "</" + mainNodeName + ">";
            return xml;
        }


        /// <summary>
        /// Wraps the fragment in an inputs root so several sibling elements parse as one document.
        /// Every child element is read whatever its name, so camera, digitalinput and relay entries
        /// all land in one dictionary.
        /// </summary>
        public static Dictionary<string, DAInput> GetInputs(string xml)
        {
            Dictionary<string, DAInput> d = new Dictionary<string, DAInput>();
            XmlDocument newConfig = new XmlDocument();
            // A null XmlResolver keeps the parser from fetching any external resource the XML
            // refers to.
            newConfig.XmlResolver = null;
            newConfig.InnerXml = "<inputs>" + xml + "</inputs>";
            foreach (XmlNode mainnode in newConfig.ChildNodes)
            {
                foreach (XmlNode inputNode in mainnode.ChildNodes)
                {
                    // Missing attributes leave these defaults: id and input -1, visible false, and
                    // empty group, privilege and input name.
                    int id = -1;
                    String urlId = "";
                    String groupName = "";
                    int input = -1;
                    Boolean visible = false;
                    String privilege = "";
                    String inputName = "";
                    string deviceId = null;
                    foreach (XmlAttribute att in inputNode.Attributes)
                    {

                        // Both ip and deviceId fill deviceId, and whichever appears last in the
                        // element wins.
                        if (att.Name == "id")
                            id = getInt(att.Value);
                        else if (att.Name == "ip")
                            deviceId = att.Value;
                        else if (att.Name == "deviceId")
                            deviceId = att.Value;
                        else if (att.Name == "group")
                            groupName = att.Value;
                        else if (att.Name == "input")
                            input = getInt(att.Value);
                        else if (att.Name == "visible")
                            visible = getBool(att.Value);

                    }
                    foreach (XmlNode parameternodes in inputNode.ChildNodes)
                    {
                        if (parameternodes.Name == "privilege")
                            privilege = parameternodes.InnerText;
                        else if (parameternodes.Name == "inputname")
                            inputName = parameternodes.InnerText;
                    }

                    urlId = SystemConfigCollection.GetUrlIdFromDbId(deviceId);

                    DAInput tmp = new DAInput(id, deviceId, input, visible, privilege, groupName, urlId);
                    tmp.InputName = inputName;
                    // On a repeated key the earlier entry is removed and logged, so the last
                    // element in the XML is the one kept.
                    if (d.ContainsKey(tmp.IpInputGroup))
                    {
                        d.Remove(tmp.IpInputGroup);
                        Britetec.Util.Logger.Log("DAAdditions", "Duplicate input: " + tmp.IpInputGroup);
                    }
                    d.Add(tmp.IpInputGroup, tmp);

                }
            }

            return d;
        }
        private static int getInt(string val)
        {
            try
            {
                return Convert.ToInt32(val);
            }
            catch (Exception)
            {
                return -1;
            }
        }
        /// <summary>
        /// Unparsable visibility text counts as visible (true). An absent attribute stays false.
        /// </summary>
        private static Boolean getBool(string val)
        {
            try
            {
                return Convert.ToBoolean(val);
            }
            catch (Exception)
            {
                return true;
            }
        }



        #region IComparable Members

        /// <summary>
        /// Orders by CompareVal alone. An argument that is not a DAInput, including null, compares
        /// as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            DAInput tmp = obj as DAInput;

            if (tmp == null)
                return 0;
            if (this.CompareVal < tmp.CompareVal)
                return -1;
            else if (this.CompareVal > tmp.CompareVal)
                return 1;
            return 0;
        }

        #endregion IComparable Members
    }
}
