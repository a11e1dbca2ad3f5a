using System;
using Britetec.VidosLite.ConfigManager.Resources.Iscsi;

namespace Ixdalin.StoreManagerUI;

/// <summary>
/// Enum of supported arrays
/// Beginning in version 4.0 this enum is obsolete.
/// Use Britetec.VidosLite.ConfigManager.Resources.Iscsi.TypeManager.AvailableTypes instead.
/// </summary>
/// <remarks>
/// Beginning in version 4.0 this enum is obsolete.
/// Use Britetec.VidosLite.ConfigManager.Resources.Iscsi.TypeManager.AvailableTypes instead.
/// </remarks>
public enum ISCSIDeviceType
{
  /// <summary>
  /// Undefined is -1, so default(ISCSIDeviceType) is Other (0), not Undefined.
  /// </summary>
  Undefined = -1,
  Other = 0,
  Ixdalin_Raid_DVA_12T = 1,
  NetApp_FAS2020 = 2,
  NetApp_FAS2050 = 3,
  NetApp_S_series = 4,
  NetApp_FAS2040 = 5,
  NetApp_FAS3xxx = 6,
  NetApp_FAS31xx = 7,
  Open_E = 8,
  MSS2008LE = 9,
  MSS2008ULE = 10,
  NetApp_E2600 = 11,
  NetApp_E2600_DC = 12,
  MSS2008I3 = 13,
  MSS2008ATOM = 14,
  NetApp_E2700 = 15,
  NetApp_E2700_DC = 16,
  /// <summary>
  /// Value 17 is unassigned; values are explicit, so never renumber them or infer the member count
  /// from the highest value.
  /// </summary>
  MSS_DIP_2K_R2 = 18,
  MSS_DIP_3K_R2 = 19,
  MSS_DIP_67K_R2 = 20,
  NetApp_UnknownESeries = 21,
  NetApp_E2800_DC = 22,
  NetApp_E2800FullDuplex = 23,
  MSS_DIP_AIO_5K = 24,
  MSS_DIP_AIO_7K = 25,
  MSS_DIP_AIO_6K = 26,
  MSS_DIP_AIO_4K = 27,
  MSS_DIP_AIO_74xx = 28,
  NetApp_E4000FullDuplex = 29,
  NetApp_E4000 = 30
}
