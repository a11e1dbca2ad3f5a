/*
 * Builds a camera record for one numbered line of a device from the device's XML. Get finds the
 * camera child whose id attribute equals the line. The constructor fills each property marked with
 * XPathAttribute through GetDAOValue, then sets the key fields from its arguments.
 */
#region
using System;
using System.Reflection;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using SCElements = Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

#endregion

namespace Britetec.SystemData.SQL.DAO
{
   internal class Camera
    {
        public string xmlNodeName()
        {
            return SCElements.SCUtils.NodeNamesByTypes[SCNodeType.camera];
        }

        public int id { get; set; }

        [XPathAttribute("@id")]
        public int line { get; set; }

        public string device_id { get; set; }

        [XPathAttribute("name")]
        public string name { get; set; }

        [XPathAttribute("codding", ConvertType.None, "")]
        public string codding { get; set; }
        [XPathAttribute("coder", ConvertType.None, "")]
        public string coder { get; set; }

        [XPathAttribute("configured", ConvertType.BoolToNumber, true)]
        public bool configured { get; set; }

        [XPathAttribute("encrypt", ConvertType.BoolToNumber, false)]
        public bool encrypt { get; set; }

        public Camera()
        {
        }

        /// <summary>
        /// Unlike Device, this constructor catches nothing and ignores Setter, so any exception
        /// from GetDAOValue or SetValue reaches the caller.
        /// </summary>
        public Camera(int cameraID, string deviceID, int line, XmlElement camera, Encryption key)
        {
            var attributes = GetType().GetProperties();
            foreach (var att in attributes)
            {
                XPathAttribute cusAtt = (XPathAttribute) Attribute.GetCustomAttribute(att, typeof(XPathAttribute));
                if (cusAtt!=null)
                {
                    att.SetValue(this, cusAtt.GetDAOValue(camera.GetNodeValue(cusAtt.XPath), att.PropertyType, key));
                }
            }
            if (name==null)
            {
                name = $"Camera {line}";
            }
            this.device_id = deviceID;
            // Runs after the reflection loop, so the argument replaces the value read from the @id
            // attribute.
            this.line = line;
            this.id = cameraID;
        }

        /// <summary>
        /// Returns the first element child with the camera node name whose id parses to line.
        /// Missing or non-numeric ids are skipped, and null is returned when nothing matches.
        /// </summary>
        private static XmlElement GetXMLCamera(XmlElement deviceElement, int line)
        {
            XmlElement camera = null;
            foreach (var cam in deviceElement.ChildNodes)
            {
                XmlElement camElement = cam as XmlElement;
                if (camElement==null)
                {
                    continue;
                }
                if (camElement.Name!=SCElements.SCUtils.NodeNamesByTypes[SCNodeType.camera])
                {
                    continue;
                }
                var line_id = camElement.GetAttribute(SCElements.SCUtils.IDAttributes[SCNodeType.camera]);
                if (!string.IsNullOrEmpty(line_id) && int.TryParse(line_id, out int camera_line))
                {
                    if (camera_line==line)
                    {
                        camera = camElement;
                        break;
                    }
                }
            }
            return camera;
        }

        public static Camera Get(string deviceID, int line, XmlElement deviceElement, Encryption key)
        {
            var camElement = GetXMLCamera(deviceElement, line);
            // An id of -1 marks a camera with no stored record yet.
            return new Camera(-1, deviceID, line, camElement, key);
        }

        /// <summary>
        /// Re-reads the XML values for an existing camera while keeping its id and line.
        /// </summary>
        public static Camera Get(Camera cam, string deviceID, XmlElement deviceElement, Encryption key)
        {

            var camElement = GetXMLCamera(deviceElement, cam.line);
            return new Camera(cam.id, deviceID, cam.line, camElement, key);
        }

    }
}
