/*
 * Defines a fixed set of storage-layout control identifiers. Each one carries a short name and a
 * slash-separated path built from its page, group and name. The static instances are passed to the
 * layout manager, for example by StorageValidation, to read or check control values.
 * SerialNumbersContols lets callers pick one of the eight serial-number controls by slot number.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration
{
  public sealed class StorageControl
  {
    /// <summary>
    /// Short control name as given to the constructor; ToString returns it, so string formatting
    /// yields the bare name rather than the path.
    /// </summary>
    public readonly string name;

    /// <summary>
    /// Path form of the control, computed once in the constructor and never updated, so it always
    /// matches name.
    /// </summary>
    public readonly string AbsoluteCID;

    public StorageControl(string name, string group, string page)
    {
      this.name = name;
      // Parts are joined in page, group, name order, which reverses the parameter order: cRaidDP
      // below gives "/BasicConfiguration/IscsiConfiguration/custom:raidDP".
      AbsoluteCID = "/" + page + "/" + group + "/" + name;
    }

    public override string ToString()
    {
      return name;
    }

    /// <summary>
    /// Most controls sit on the BasicConfiguration page; the exceptions are cLunsize (page and
    /// group Info), cIscsiTInfo and cTargetEditor (TARGET_PAGE) and cChapPassword (page General,
    /// group Password).
    /// </summary>
    public static readonly StorageControl cIscsiTSpares = new StorageControl("custom:iscsiTargetSpares", "IscsiConfiguration", "BasicConfiguration");

    public static readonly StorageControl cRaidDP = new StorageControl("custom:raidDP", "IscsiConfiguration", "BasicConfiguration");

    public static readonly StorageControl cLunsize = new StorageControl("custom:lunsize", "Info", "Info");

    public static readonly StorageControl cIscsiCapacity = new StorageControl("custom:iscsiCapacity", "IscsiConfiguration", "BasicConfiguration");

    public static readonly StorageControl cIscsiInitProgress = new StorageControl("custom:iscsiInitializingProgress", "IscsiConfiguration", "BasicConfiguration");

    public static readonly StorageControl cIscsiNrLuns = new StorageControl("custom:iscsiNrLuns", "IscsiConfiguration", "BasicConfiguration");

    /// <summary>
    /// The eight serial-number controls share the SerialNumber group and differ only in the
    /// trailing digit of their name.
    /// </summary>
    public static readonly StorageControl cIscsiSerialNr0 = new StorageControl("custom:iscsiSerialNr0", "SerialNumber", "BasicConfiguration");

    public static readonly StorageControl cIscsiSerialNr1 = new StorageControl("custom:iscsiSerialNr1", "SerialNumber", "BasicConfiguration");

    public static readonly StorageControl cIscsiSerialNr2 = new StorageControl("custom:iscsiSerialNr2", "SerialNumber", "BasicConfiguration");

    public static readonly StorageControl cIscsiSerialNr3 = new StorageControl("custom:iscsiSerialNr3", "SerialNumber", "BasicConfiguration");

    public static readonly StorageControl cIscsiSerialNr4 = new StorageControl("custom:iscsiSerialNr4", "SerialNumber", "BasicConfiguration");

    public static readonly StorageControl cIscsiSerialNr5 = new StorageControl("custom:iscsiSerialNr5", "SerialNumber", "BasicConfiguration");

    public static readonly StorageControl cIscsiSerialNr6 = new StorageControl("custom:iscsiSerialNr6", "SerialNumber", "BasicConfiguration");

    public static readonly StorageControl cIscsiSerialNr7 = new StorageControl("custom:iscsiSerialNr7", "SerialNumber", "BasicConfiguration");

    public static readonly StorageControl cIscsiCapLuns = new StorageControl("custom:iscsiCapLuns", "IscsiConfiguration", "BasicConfiguration");

    public static readonly StorageControl cIscsiASpares = new StorageControl("custom:iscsiActualSpares", "IscsiConfiguration", "BasicConfiguration");

    public static readonly StorageControl cIscsiInfo = new StorageControl("custom:iscsiInfo", "IscsiInformation", "BasicConfiguration");

    public static readonly StorageControl cIscsiTInfo = new StorageControl("custom:iScsiTargetInfo", "Info", "TARGET_PAGE");

    public static readonly StorageControl cHideLastElement = new StorageControl("custom:hideLastElement", "IscsiConfiguration", "BasicConfiguration");

    public static readonly StorageControl cIscsiDeleteLuns = new StorageControl("custom:iscsiDeleteLuns", "IscsiConfiguration", "BasicConfiguration");

    public static readonly StorageControl cIscsiInitLuns = new StorageControl("custom:iscsiInitLuns", "IscsiConfiguration", "BasicConfiguration");

    public static readonly StorageControl cIscsiHardReset = new StorageControl("custom:iscsiHardReset", "IscsiConfiguration", "BasicConfiguration");

    public static readonly StorageControl cIscsiLunsNr = new StorageControl("custom:iscsiLunsNr", "IscsiConfiguration", "BasicConfiguration");

    /// <summary>
    /// This name has no custom: prefix, so its path is "/TARGET_PAGE/LUN_GROUP/dyngrid01".
    /// </summary>
    public static readonly StorageControl cTargetEditor = new StorageControl("dyngrid01", "LUN_GROUP", "TARGET_PAGE");

    public static readonly StorageControl cSave = new StorageControl("custom:saveButton", "IscsiConfiguration", "BasicConfiguration");

    public static readonly StorageControl cChapPassword = new StorageControl("custom:chapPassword", "Password", "General");

    /// <summary>
    /// Keys 0 to 7 match the digit in each control's name. Static initializers run in textual
    /// order, so this field must stay below the cIscsiSerialNr fields; declared above them, it
    /// would be filled with nulls.
    /// </summary>
    public static Dictionary<int, StorageControl> SerialNumbersContols = new Dictionary<int, StorageControl>
    {
      { 0, cIscsiSerialNr0 },
      { 1, cIscsiSerialNr1 },
      { 2, cIscsiSerialNr2 },
      { 3, cIscsiSerialNr3 },
      { 4, cIscsiSerialNr4 },
      { 5, cIscsiSerialNr5 },
      { 6, cIscsiSerialNr6 },
      { 7, cIscsiSerialNr7 }
    };
  }
}
