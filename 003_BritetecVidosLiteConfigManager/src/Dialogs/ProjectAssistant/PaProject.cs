using System.Collections.Generic;
using System.IO;
using System.Xml;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.Dialogs.ProjectAssistant
{
    /// <summary>
    /// One imported project: its name (the "name" attribute of the root element, else the file
    /// name) and its devices (the "Device" elements), shown under the project's tree node.
    /// </summary>
    public class PaProject
    {
        public string Name { get; set; }

        public List<PaDevice> Devices { get; } = new List<PaDevice>();

        public DBTreeListViewNode TreeNode { get; }

        public PaProject(XmlDocument xml, string file, DBTreeListViewNode treeNode)
        {
            TreeNode = treeNode;
            Name = xml.DocumentElement.GetAttribute("name");
            if (string.IsNullOrEmpty(Name))
                Name = Path.GetFileNameWithoutExtension(file);
            foreach (XmlElement device in xml.DocumentElement.GetElementsByTagName("Device"))
                Devices.Add(new PaDevice(device));
        }
    }
}
