/*
 * Describes one stored setting: its database path, its default value, the TypeCode of that
 * default, and an optional change callback. The callback takes either the path and value, or the
 * path, value and one more string; each constructor sets only its own callback kind.
 */
using System;

#nullable enable

namespace Britetec.VidosLite.ConfigManager.Settings;

public class SettingsItemDescription
{
    public TypeCode TypeCode;
    public object? DefaultValue;
    public Action<string, object>? OnChange;
    public Action<string, object, string>? OnChangeAdv;
    public string DatabasePath = "";

    public SettingsItemDescription(string dbPath, object? defaultValue, Action<string, object>? onChange = null)
    {
        if (defaultValue != null)
        {
            // TypeCode follows the runtime type of the default, so 0 gives Int32 and false gives
            // Boolean. A null default leaves TypeCode at TypeCode.Empty.
            TypeCode = Type.GetTypeCode(defaultValue.GetType());
        }

        DefaultValue = defaultValue;
        DatabasePath = dbPath;
        OnChange = onChange;
    }

    public SettingsItemDescription(string dbPath, object? defaultValue, Action<string, object, string>? onChange = null)
    {
        if (defaultValue != null)
        {
            TypeCode = Type.GetTypeCode(defaultValue.GetType());
        }

        DefaultValue = defaultValue;
        DatabasePath = dbPath;
        OnChangeAdv = onChange;
    }
}
