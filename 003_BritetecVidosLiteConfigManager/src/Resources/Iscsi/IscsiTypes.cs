namespace Britetec.VidosLite.ConfigManager.Resources.Iscsi
{
  /// <summary>
  /// Entry types of the tag lists that the iSCSI commands of a VRM send and answer (each entry: 16-bit
  /// length, 16-bit type, payload). Addresses and list entries share one type space, so no two values meet.
  /// </summary>
  public static class IscsiTypes
  {
    public enum AuthorityType : ushort
    {
      IP_MAIN = 0x0001,
      IP_ALTERNATIVE = 0x0002,
    }

    public enum ListType : ushort
    {
      SESSION = 0x0010,
      OPERATION_STATUS = 0x0011,
      SESSION_IQN = 0x0012,
    }
  }
}
