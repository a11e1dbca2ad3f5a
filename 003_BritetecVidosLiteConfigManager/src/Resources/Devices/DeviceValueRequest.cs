/*
 * Bundles a device path with an optional string value, options and an attachment such as a string
 * parameter set. Each constructor fills a different subset, and Clone copies all four fields into
 * a new request.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;
using Newtonsoft.Json;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

public partial class DeviceValueRequest
{
    public ValueOptions ValueOptions;
    public IAttachment Attachment;

    public string Path = "";
    public string Value = "";

    public DeviceValueRequest(string path, ValueOptions vo = null)
    {
        Path = path;
        ValueOptions = vo;
    }

    public DeviceValueRequest(string path, string value, ValueOptions vo = null)
    {
        Path = path;
        Value = value;
        ValueOptions = vo;
    }

    public DeviceValueRequest(string path, IAttachment attachment, ValueOptions vo = null)
    {
        Path = path;
        ValueOptions = vo;
        Attachment = attachment;
    }

    /// <summary>
    /// Marks what travels with a request besides its value; the device reads it by its type.
    /// </summary>
    public interface IAttachment
    {
    }

    /// <summary>
    /// A string-keyed parameter set that can travel with a request as its attachment.
    /// </summary>
    public class Parameters : Dictionary<string, string>, IAttachment
    {}

    public DeviceValueRequest Clone()
    {
        // The copy is shallow: the new request shares the same attachment and options objects.
        var r = new DeviceValueRequest(Path, Attachment, ValueOptions);
        r.Value = Value;
        return r;
    }
}
