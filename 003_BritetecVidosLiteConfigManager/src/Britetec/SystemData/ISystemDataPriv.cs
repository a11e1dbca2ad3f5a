using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.SystemData;

/// <summary>
/// Delegate function which can store a part of a xml file binary
/// </summary>
/// <param name="path">Path of binary data to be encryptet(startet from 'root')</param>
/// <param name="value">Value to encrypt</param>
/// <param name="iSystemData">the file which will be saved, and updated</param>
public delegate void Callback(string path, string value, ISystemData iSystemData);

public delegate void DBChangedByExternalEvent(string filename);

public interface ISystemDataPriv: ISystemData
{
    event DBChangedByExternalEvent ExternalDatabaseChanged;

    /// <summary>
    /// ok is a ref argument, so it must be assigned before the call; read it afterwards to judge
    /// the returned string.
    /// </summary>
    string GetElement(string path, ref bool ok);

    SCDBPermissions XmlPermissions { get; }
}
