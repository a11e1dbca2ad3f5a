/*
 * Wraps raw capability and configuration byte arrays from a device and exposes their fields,
 * either at fixed offsets or by walking length-prefixed records. Each wrapper gets its bytes
 * through Set or its constructor and decodes them only when a getter runs.
 * ImagePipeFeaturesCollection keeps one item per descriptor number under a lock and gives a
 * content-based hash for change detection. ConfGetEncDynSceneCtrlInfo walks tag/length records and
 * turns the result into display text or a ValueViewItem tree. With no data, the Recorder,
 * resolution and calibration wrappers return 0, false or empty text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
  /// <summary>
  /// Exposes device capability values read from the base class's raw bytes. Each byte index from 0
  /// through 17 is read twice, first with a second argument of 0 and then with 4, so every index
  /// backs two properties.
  /// </summary>
  public class BiComDeviceCapabilities : BiComCapabilitiesBase, IReflectionAware
  {
    public byte Defog
    {
      get { return GetByte(0, 0); }
    }
    public byte DefogIntensities
    {
      get { return GetByte(0, 4); }
    }
    public byte SharpnessMode
    {
      get { return GetByte(1, 0); }
    }
    public byte SharpnessLevel
    {
      get { return GetByte(1, 4); }
    }
    public byte DayNearFocusLimit
    {
      get { return GetByte(2, 0); }
    }
    public byte NightNearFocusLimit
    {
      get { return GetByte(2, 4); }
    }
    public byte ConfigurableNumberOfSectors
    {
      get { return GetByte(3, 0); }
    }
    public byte PictureProfiles
    {
      get { return GetByte(3, 4); }
    }
    public byte StabilizationMode
    {
      get { return GetByte(4, 0); }
    }
    public byte HighSensitivityMode
    {
      get { return GetByte(4, 4); }
    }
    public byte DigitalZoomMode
    {
      get { return GetByte(5, 0); }
    }
    public byte WhiteBalanceMode
    {
      get { return GetByte(5, 4); }
    }
    public byte AutoFocusRegionCommand
    {
      get { return GetByte(6, 0); }
    }
    public byte GammaSchemes
    {
      get { return GetByte(6, 4); }
    }
    public byte ColorNightModePriority
    {
      get { return GetByte(7, 0); }
    }
    public byte ShutterLimit
    {
      get { return GetByte(7, 4); }
    }
    public byte OpticalZoomLimit
    {
      get { return GetByte(8, 0); }
    }
    public byte HardPanLimits
    {
      get { return GetByte(8, 4); }
    }
    public byte PresetAEregion
    {
      get { return GetByte(9, 0); }
    }
    public byte BlackLineEnhancement
    {
      get { return GetByte(9, 4); }
    }
    public byte FineEdge
    {
      get { return GetByte(10, 0); }
    }
    public byte CameraBlockFwUploading
    {
      get { return GetByte(10, 4); }
    }
    public byte PanZeroOffset
    {
      get { return GetByte(11, 0); }
    }
    public byte iDNRDisabled
    {
      get { return GetByte(11, 4); }
    }
    public byte Wiper
    {
      get { return GetByte(12, 0); }
    }
    public byte RainSensor
    {
      get { return GetByte(12, 4); }
    }
    public byte Contrast
    {
      get { return GetByte(13, 0); }
    }
    public byte Brightness
    {
      get { return GetByte(13, 4); }
    }
    public byte ColorHueRange
    {
      get { return GetByte(14, 0); }
    }
    public byte IrisPriority
    {
      get { return GetByte(14, 4); }
    }
    public byte UCSInvertedTilt
    {
      get { return GetByte(15, 0); }
    }
    public byte RedLightPriority
    {
      get { return GetByte(15, 4); }
    }
    public byte WiperDisableMode
    {
      get { return GetByte(16, 0); }
    }
    public byte MotorsTurboMode
    {
      get { return GetByte(16, 4); }
    }
    public byte IrisLimits
    {
      get { return GetByte(17, 0); }
    }
    public byte AntiSaturationFunction
    {
      get { return GetByte(17, 4); }
    }
    /// <summary>
    /// Stores the input after FixByteOrder rather than as given, so every getter above reads the
    /// reordered bytes. A new array replaces the previous value.
    /// </summary>
    public override void Set(byte[] arr)
    {
      m_rawValue = FixByteOrder(arr);
    }
    

  }

  /// <summary>
  /// Holds one ImagePipeFeatures per ushort descriptor number. SetItem, GetItem and the hash lock
  /// the dictionary, while Items hands out the same dictionary without locking.
  /// </summary>
  public class ImagePipeFeaturesCollection
  {
    public Dictionary<ushort, ImagePipeFeatures> Items
    {
      get
      {
        return m_imagePipeFeatures;
      }
    }

    /// <summary>
    /// Also serves as the lock object, so the three locking methods serialize on it.
    /// </summary>
    private Dictionary<ushort, ImagePipeFeatures> m_imagePipeFeatures = new Dictionary<ushort, ImagePipeFeatures>();

    /// <summary>
    /// Creates the entry on the first call for a descriptor and afterwards calls Set on the
    /// existing object. References obtained earlier from GetItem keep pointing at the object that
    /// receives the new array.
    /// </summary>
    public void SetItem(ushort numDescr, byte[] arr)
    {
      lock (m_imagePipeFeatures)
      {
        ImagePipeFeatures item;
        // If it is first time the item is set.
        if (!m_imagePipeFeatures.TryGetValue(numDescr, out item))
        {
          item = new ImagePipeFeatures();
          m_imagePipeFeatures.Add(numDescr, item);
        }

        item.Set(arr);
      }     
    }

    /// <summary>
    /// Returns null for a descriptor that has never been set, rather than throwing.
    /// </summary>
    public ImagePipeFeatures GetItem(ushort numDescr)
    {
      lock (m_imagePipeFeatures)
      {          
        ImagePipeFeatures item;
        if (m_imagePipeFeatures.TryGetValue(numDescr, out item))
        {
          return item;
        }
      }

      return null;
    }

    /// <summary>
    /// The hash is the sum of the raw arrays' content hashes, so an array replaced by an equal one
    /// keeps it. The order of the dictionary does not affect the sum.
    /// </summary>
    public int GeCollectiontHashCode()
    {
      int hash = 0;
      lock (m_imagePipeFeatures)
      {
        foreach (KeyValuePair<ushort, ImagePipeFeatures> kvp in m_imagePipeFeatures)
        {
          if (kvp.Value.RawValue != null)
          {
            // The per-item hash folds each byte as h*31+b, so RawValue {1, 2} gives (0*31+1)*31+2
            // = 33. Long arrays overflow int and wrap in the default unchecked context. Items
            // whose RawValue is null add nothing.
            hash += kvp.Value.RawValue.Aggregate(0, (h, b) => h * 31 + b);
          }

        }
      }

      return hash;
    }
  }

  /// <summary>
  /// Reads recorder capabilities from fixed offsets: a 32-bit version at 0, 16-bit minor and
  /// recorder versions at 4 and 6, and a 32-bit mode flag word at 8. A full value therefore spans
  /// 12 bytes, and without data every getter returns 0 or false.
  /// </summary>
  public class Recorder : IReflectionAware
  {
    public enum RecorderModeEn
    {
      StandardRecording = 0x0001,
      DualRecording = 0x0002,
      BufferedRecording = 0x0004
    }

    byte[] m_arr;

    public uint RecordFormatVersion
    {
      get
      {
        if (m_arr == null)
          return 0;
        return ConvertArray.ToUInt32(m_arr, 0);
      }
    }

    public uint RecordFormatVersionMinor
    {
      get
      {
        if (m_arr == null)
          return 0;
        return ConvertArray.ToUInt16(m_arr, 4);
      }
    }

    public uint RecorderVersion
    {
      get
      {
        if (m_arr == null)
          return 0;
        return ConvertArray.ToUInt16(m_arr, 6);
      }
    }

    public bool StandardRecording
    {
      get
      {
        return SupportedRecorderMode(RecorderModeEn.StandardRecording);
      }
    }

    public bool DualRecording
    {
      get
      {
        return SupportedRecorderMode(RecorderModeEn.DualRecording);
      }
    }

    public bool BufferedRecording
    {
      get
      {
        return SupportedRecorderMode(RecorderModeEn.BufferedRecording);
      }
    }

    /// <summary>
    /// Keeps the caller's array reference. Nothing is parsed until a getter runs.
    /// </summary>
    public void Set(byte[] arr)
    {
      m_arr = arr;
    }

    /// <summary>
    /// Tests the flag word's bit for the given mode. For example, flags 0x0005 report
    /// StandardRecording (0x1) and BufferedRecording (0x4) but not DualRecording (0x2).
    /// </summary>
    public bool SupportedRecorderMode(RecorderModeEn mode)
    {
      if (m_arr == null)
        return false;

      int suppFlags = ConvertArray.ToInt32(m_arr, 8);

      return (suppFlags & (int)mode) > 0;
    }
  }

  /// <summary>
  /// Counts fixed 8-byte entries. Integer division drops a trailing partial entry, so 20 bytes give
  /// 2.
  /// </summary>
  public class DptzStaticCaps : IReflectionAware
  {
    byte[] m_arr;

    public int Count
    {
      get
      {
        if (m_arr == null || m_arr.Length  == 0)
          return 0;

        return m_arr.Length / 8;
      }
    }

    public void Set(byte[] arr)
    {
      m_arr = arr;
    }
  }

  /// <summary>
  /// Width and height are 32-bit values at offsets 0 and 4. Null or empty data yields 0 for both.
  /// </summary>
  public class MaxDecResolution : IReflectionAware
  {
    byte[] m_arr;

    public int Width
    {
      get
      {
        if (m_arr == null || m_arr.Length == 0)
          return 0;

        return ConvertArray.ToInt32(m_arr, 0);
      }
    }

    public int Height
    {
      get
      {
        if (m_arr == null || m_arr.Length == 0)
          return 0;

        return ConvertArray.ToInt32(m_arr, 4);
      }
    }

    public void Set(byte[] arr)
    {
      m_arr = arr;
    }
  }

  /// <summary>
  /// Each byte stands for one line, numbered from 1 by position. A value of 0 means calibration is
  /// not available, the line's own number means available and not dependent, and any other value is
  /// the line it depends on.
  /// </summary>
  public class CalibrationLineDependencies: IReflectionAware
  {
    byte[] m_arr = new byte[] { 1, 0 };

    public string CalibrationDependencies
    {
      get
      {
        if (m_arr == null)
          return "";

        StringBuilder calDepText = new StringBuilder();
        // The data {1, 1, 3} gives "1, 2->1, 3". A zero byte adds only the separator, and null
        // data gives an empty string.
        int i = 1;
        foreach (byte dependsOn in m_arr)
        {
          if (i > 1)
          {
            calDepText.Append(", ");
          }
          
          if (dependsOn != 0)
          {
            if (dependsOn == i)
            {
              calDepText.Append(i);
            }
            else
              
            {
              calDepText.Append(i);
              calDepText.Append("->");
              calDepText.Append(dependsOn);
            }
          }

           
          i++;
        }

        return calDepText.ToString();
      }
    }

    public bool CalibrationDependent(int line)
    {
      return m_arr != null && m_arr.Length >= line && m_arr[line - 1] > 0 && m_arr[line - 1] != line;
    }

    public bool CalibrationAvailable(int line)
    {
      return m_arr != null && m_arr.Length >= line && m_arr[line - 1] > 0;
    }

    public void Set(byte[] arr)
    {
      m_arr = arr;
    }
  }

  public class ConfEncProfileResolutionOptions
  {
    public List<Item> Items { get; private set; } = new List<Item>();
    public ConfEncProfileResolutionOptions(byte[] arr)
    {
      Set(arr);
    }

    /// <summary>
    /// Walks records laid back to back. Each starts with a 16-bit length covering the whole record,
    /// and the next record begins that many bytes later. Parsing stops on a zero length or when
    /// fewer than 2 bytes remain for the next length. Arrays under 4 bytes are ignored, and Set
    /// appends to Items without clearing it, so a second call adds to the earlier records.
    /// </summary>
    public void Set(byte[] arr)
    {
      if (arr == null || arr.Length < 4)
        return;

      ushort itemLength = ConvertArray.ToUInt16(arr, 0);
      
      int index = 0;

      while (itemLength > 0)
      {
        // The item keeps the whole array plus its start offset and reads its fields from there
        // when asked.
        Items.Add(new Item(arr, index));
        index += itemLength;
        if (arr.Length >= index + 2)
        {
          itemLength = ConvertArray.ToUInt16(arr, index); 
        }
        else
        {
          itemLength = 0;
        }
      }
    }

    /// <summary>
    /// All offsets are relative to the record start m_index: bytes 0-1 hold the record length and
    /// bytes 2-3 hold Tag.
    /// </summary>
    public class Item : ConfBase
    {
      private int m_index;

      public ushort Tag { get { return GetUInt16(m_index + 2); } }
      /// <summary>
      /// For Tag 1, bytes 4 and 5 belong to Id, so Stream and AbsCoder return 0 for any tag but 2.
      /// </summary>
      public byte Stream { get { return Tag == 2? m_valArr[m_index + 4]: (byte)0; } } // Applies only to Tag = 2
      public byte AbsCoder { get { return Tag == 2 ? m_valArr[m_index + 5] : (byte)0; } } // Applies only to Tag = 2
      public int Id { get { return GetInt(m_index + GetSuffixValueIndex(), 4); } }
      public int Height { get { return GetInt(m_index + GetSuffixValueIndex() + 8, 4); } }
      public int Width { get { return GetInt(m_index + GetSuffixValueIndex() + 4, 4); } }

      public Item(byte[] data, int index) : base(data)
      {
        m_index = index;
      }

      /// <summary>
      /// Tag 1 places Id, Width and Height at record offsets 4, 8 and 12. Any other tag places them
      /// at 8, 12 and 16, leaving bytes 4 and 5 for Stream and AbsCoder when Tag is 2.
      /// </summary>
      private int GetSuffixValueIndex()
      {
        if (Tag == 1)
          return 4;

        return 8;
      }
    }
  }

  /// <summary>
  /// Reads a fixed 18-byte layout: two 16-bit counts at offsets 0 and 2, then one byte per field
  /// from offset 4 to 17, each read either raw or through GetBool.
  /// </summary>
  public class ConfEncStampingProperties : ConfBase
  {
    public ushort UTF16CharsPerLine { get { return GetUInt16(0); } }
    public ushort CamNameLines { get { return GetUInt16(2); } }
    public byte AlarmStampingLines { get { return m_valArr[4]; } }
    public bool TimeStampSupport { get { return GetBool(5); } }
    public byte TimeStampRes { get { return m_valArr[6]; } }
    public bool TranspStampSupport { get { return GetBool(7); } }
    public bool BannerModeSupport { get { return GetBool(8); } }
    public byte ExtendedSysconAreas { get { return m_valArr[9]; } }
    public bool SpinnerStampSupport { get { return GetBool(10); } }
    public bool BigFontSupport { get { return GetBool(11); } }
    public bool SeperateLogoAreaSupport { get { return GetBool(12); } }
    
    public bool InfoStampSupport { get { return GetBool(13); } }

    public byte MaxLogoSize { get { return m_valArr[14]; } }
    public byte CustomStampingLines { get { return m_valArr[15]; } }
    public bool ColorSupport { get { return GetBool(16); } }
    public bool CustomFontSupport { get { return GetBool(17); } }
    public ConfEncStampingProperties(byte[] arr) : base(arr)
    { }
  }

  /// <summary>
  /// Parses a tag/length list into one optional ImagePipeOffsetInfo and a list of bitrate
  /// modifiers, and presents them as text or as a ValueViewItem tree.
  /// </summary>
  public class ConfGetEncDynSceneCtrlInfo: Utility.IValueView, IReflectionAware
  {
    public string[,] VVItems
    {
      get
      {
        return new string[,] {
          { "ImagePipeOffsetInfo", "ImagePipeOffsetInfo" },
        };
      }
    }

    /// <summary>
    /// Parses the bytes into a new instance. It returns one expanded node with six children for the
    /// offset info when present, then one expanded node per bitrate modifier in parse order.
    /// </summary>
    public static List<ValueViewItem> GetValueViewItems(byte[] value)
    {
      ConfGetEncDynSceneCtrlInfo imgPipeOffsInfo = new ConfGetEncDynSceneCtrlInfo(value);

      List<ValueViewItem> items = new List<ValueViewItem>();
      ValueViewItem item = null;
      if (imgPipeOffsInfo.ImagePipeOffsetInfo != null)
      {
        item = new ValueViewItem("ImagePipeOffsetInfo", (object)""); item.Expand = true;
        item.Nodes = new List<ValueViewItem>();
        item.Nodes.Add(new ValueViewItem("LeadingStream", imgPipeOffsInfo.ImagePipeOffsetInfo.LeadingStream));
        item.Nodes.Add(new ValueViewItem("CurrentEncoderProfile", imgPipeOffsInfo.ImagePipeOffsetInfo.CurrentEncoderProfile));
        item.Nodes.Add(new ValueViewItem("CurrentBitrateReductionMode", imgPipeOffsInfo.ImagePipeOffsetInfo.CurrentBitrateReductionMode));
        item.Nodes.Add(new ValueViewItem("SharpnessOffset", imgPipeOffsInfo.ImagePipeOffsetInfo.SharpnessOffset));
        item.Nodes.Add(new ValueViewItem("TemporalNoiseFilterOffset", imgPipeOffsInfo.ImagePipeOffsetInfo.TemporalNoiseFilterOffset));
        item.Nodes.Add(new ValueViewItem("SpatialNoiseFilterOffset", imgPipeOffsInfo.ImagePipeOffsetInfo.SpatialNoiseFilterOffset));
        items.Add(item);
      }

      if (imgPipeOffsInfo.BitrateModifiers != null && imgPipeOffsInfo.BitrateModifiers.Count > 0)
      {
        foreach (BitrateModifierItem bri in imgPipeOffsInfo.BitrateModifiers)
        {
          item = new ValueViewItem("BitrateModifierItem", (object)""); item.Expand = true;
          item.Nodes = new List<ValueViewItem>();
          item.Nodes.Add(new ValueViewItem("StreamID", bri.StreamID));
          item.Nodes.Add(new ValueViewItem("BitrateModifier", bri.BitrateModifier));
          items.Add(item);
        }
      }

      return items;
    }

    public ImagePipeOffsetInfo ImagePipeOffsetInfo { get; set; }
    public List<BitrateModifierItem> BitrateModifiers { get; set; }

    public string StreamsModiefierInfo
    {
      get
      {
        // Returns "" when no tag 1 record was seen.
        if (BitrateModifiers == null || BitrateModifiers.Count == 0)
          return "";

        StringBuilder sb = new StringBuilder();
        foreach (BitrateModifierItem item in BitrateModifiers)
        {
          // Writes one line per stream. The reduction is (1000 - BitrateModifier) / 10, so a
          // modifier of 750 reads as up to 25% and 1000 reads as 0%.
          sb.AppendLine(string.Format(tr("Stream {0}: up to {1}% bit rate reduction"), item.StreamID, Math.Round((double)((1000 - item.BitrateModifier) / 10))));
        }

        return sb.ToString();
      }
    }

    /// <summary>
    /// Passes the class name as the translation context along with the text.
    /// </summary>
    private static string tr(string text)
    {
      return Britetec.Translator.Translate("ConfGetEncDynSceneCtrlInfo", text);
    }


    public ConfGetEncDynSceneCtrlInfo(byte[] arr)
    {
      Set(arr);
    }

    /// <summary>
    /// Each record is a 16-bit tag and a 16-bit length, followed by that many bytes. The loop stops
    /// when a full 4-byte header no longer fits, or on a negative length or one longer than the
    /// bytes left. Tag 0 sets ImagePipeOffsetInfo, with a later tag 0 replacing an earlier one. Tag
    /// 1 appends a modifier, and other tags are skipped by their length.
    /// </summary>
    public void Set(byte[] arr)
    {
      if (arr == null || arr.Length < 4)
        return;

      int index = 0;

      while (index + 4 <= arr.Length)
      {
        int tag = ConvertArray.ToInt16(arr, index);
        index += 2;
        int len = ConvertArray.ToInt16(arr, index);
        index += 2;

        if (len < 0 || len > arr.Length - index)
          break;

        if (tag == 0)
        {
          ImagePipeOffsetInfo = new ImagePipeOffsetInfo(ConvertArray.GetSub(arr, index, len));
        }
        else if (tag == 1)
        {
          if (BitrateModifiers == null && BitrateModifiers == null)
          {
            // The list is created only on the first tag 1 record, so BitrateModifiers stays null
            // when there is none.
            BitrateModifiers = new List<BitrateModifierItem>();
          }

          BitrateModifiers.Add(new BitrateModifierItem(ConvertArray.GetSub(arr, index, len)));
        }

        index += len;
      }

    }
  }

  /// <summary>
  /// Reads six single bytes: three unsigned values at offsets 0 to 2, then three signed offsets at
  /// 3 to 5, each in the range -128 to 127.
  /// </summary>
  public class ImagePipeOffsetInfo : ConfBase
  {
    public byte LeadingStream { get { return GetByte(0); } }
    public byte CurrentEncoderProfile { get { return GetByte(1); } }
    public byte CurrentBitrateReductionMode { get { return GetByte(2); } }
    public sbyte SharpnessOffset { get { return GetSByte(3); } }
    public sbyte TemporalNoiseFilterOffset { get { return GetSByte(4); } }
    public sbyte SpatialNoiseFilterOffset { get { return GetSByte(5); } }

    public ImagePipeOffsetInfo(byte[] arr) : base(arr)
    { }
  }
}
