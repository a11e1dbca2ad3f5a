/*
 * Bit flags for conditions that can disable a control; several names alias the same bits.
 */
using System;
using System.Linq.Expressions;


namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util
{
    /// <summary>
    /// Flags for checking certain conditions, e.g device connected, Protected,...
    /// </summary>
    [Flags]
    public enum DisableConditionEnum
        {
            MultipleDevices = 1 << 1,
            Protected       = 1 << 3,
            HdRecordingActive1 = 1 << 8,
            HdRecordingActive2 = 1 << 9,
            /// <summary>
            /// Combines bits 8 and 9 into 768, so a HasFlag test against it needs both bits set.
            /// </summary>
            HdRecordingActive  =   HdRecordingActive1 | HdRecordingActive2,
            None = 0,
            ExternalControl = 1 << 4,
            NotMultihostDevice = 1 << 5,
            DCE_TargetsReadOnly = 1 << 6,
            Preview = 1 << 7,
            RecordingAutoActive = HdRecordingActive1,
            RecordingMDActive = HdRecordingActive2,
            /// <summary>
            /// Always equals 890, every named bit except Preview (128), so it does not include the
            /// preview condition.
            /// </summary>
            Always = MultipleDevices | Protected | HdRecordingActive | ExternalControl | NotMultihostDevice | DCE_TargetsReadOnly,
        }
}
