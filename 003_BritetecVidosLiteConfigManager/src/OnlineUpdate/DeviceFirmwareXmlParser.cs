using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;

/// <summary>
/// Reads the firmware list of the download store (index.php?type=FW&amp;format=XML): one
/// &lt;file&gt; element per firmware file, its name, download URL and SHA-256 checksum given as
/// attributes or child elements "name", "url" and "sha256", for example
/// &lt;files&gt;&lt;file name="CPP13_FW_8.18.0066.fw" url="https://..." sha256="..."/&gt;&lt;/files&gt;.
/// Lives in the global namespace, where CheckDeviceFirmwareUpdate imports it from.
/// </summary>
public class DeviceFirmwareXmlParser
{
    public List<FirmwareFile> ParseXmlFile(string xml)
    {
        return XDocument.Parse(xml).Descendants().Where(e => e.Name.LocalName == "file").Select(e => new FirmwareFile(FirmwareFile.FFType.None, null)
        {
            Name = GetValue(e, "name"),
            URL = GetValue(e, "url"),
            SHA256Checksum = GetValue(e, "sha256")
        }).ToList();
    }

    static string GetValue(XElement file, string name)
    {
        return (string)file.Attribute(name) ?? (string)file.Elements().FirstOrDefault(e => e.Name.LocalName == name);
    }
}
