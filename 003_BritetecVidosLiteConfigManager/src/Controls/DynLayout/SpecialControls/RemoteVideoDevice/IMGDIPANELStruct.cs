using System;
// ReSharper disable InconsistentNaming

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.RemoteVideoDevice
{
    /// <summary>
    /// The index of the current recording span
    /// </summary>
    public struct CurrentRecordingSpan
    {
      /// <summary>
      /// Field order is the data layout: 4-byte IP, two single bytes, then a 2-byte span index, 8
      /// bytes in all.
      /// </summary>
      public UInt32 m_IP ;
      public byte m_TargetIndex;
      public byte m_Lun;
      public  UInt16 m_SpanIndex;
    };

    /// <summary>
    /// This records the recording status of its respective recording
    /// </summary>
    public struct RecordingStatusStruct
    { 
         /// <summary>
         /// Field order and widths are the layout of this record. Reordering or resizing fields
         /// changes every offset after them.
         /// </summary>
         public byte    m_Camera;
         public byte    m_RecordingIndex;
         public byte    m_Status;
         public byte    m_Error;
         /// <summary>
         /// Embedded by value, so its 8 bytes sit inline at offset 4.
         /// </summary>
         public  CurrentRecordingSpan  m_currentRecordingSpan;
         public  UInt32    m_Reserved;
         public  UInt32    m_Datarate;
         public  UInt32    m_PacketAllocNoWait;
         public  UInt32    m_PacketAllocWait;
         public  UInt32    m_PacketAllocFailed;
         public  UInt32    m_RecentTimePeriod;
         /// <summary>
         /// The 64-bit counters follow 36 bytes of earlier fields. Under default sequential packing
         /// they are aligned to offset 40.
         /// </summary>
         public  UInt64    m_PacketsRecorded;
         public  UInt64    m_PacketsLost;
     };


}
