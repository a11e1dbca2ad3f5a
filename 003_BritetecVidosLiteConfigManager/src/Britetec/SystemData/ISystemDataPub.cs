/*
 * Declares the database kinds and the change and export contracts layered on ISystemDataPriv:
 * ISystemConfigLocal adds a change event, and ISystemConfigEncrypt adds an onWrite hook returning
 * bool.
 */
using System;
using System.Security;

namespace Britetec.SystemData;

public enum Database
{
    File,
    MySql,
    MsSql
}

public delegate void DatabaseChangedEvent(string xpath, object val);

public interface ISystemConfigExport
{
    void Export(string file, SecureString password);
}

public interface ISystemConfigEncrypt: ISystemConfigLocal
{
    event Func<SystemDataXML.WriteConfigAction, ISystemDataPriv, bool> onWrite;
}

public interface ISystemConfigLocal: ISystemDataPriv
{
    event DatabaseChangedEvent DatabaseChanged;
}
