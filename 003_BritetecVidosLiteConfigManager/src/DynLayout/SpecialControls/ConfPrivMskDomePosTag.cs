/*
 * Parses and rebuilds the binary privacy-mask dome-position payload as a run of length-prefixed
 * tags. Each tag starts with a 16-bit length that counts its own 4-byte header, followed by a
 * 16-bit tag id. ConfPrivMskDomePos walks a received buffer tag by tag, wraps the PTZ-command tags
 * in ConfPrivMskDomePosTag, and GetByteArray joins the kept tags back together.
 * ConfPrivMskDomePosTag holds the command at byte 4 and the mask id at byte 5.
 * ConfPrivMskDomeConfig keeps three on/off flags at bytes 4 to 6 of a fixed 12-byte tag.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Britetec.VidosLite.ConfigManager.RcppTools;


  public interface IConfPrivMskTag
  {
    ushort Length { get; }
    /// <summary>
    /// Returns the tag's full wire bytes; ConfPrivMskDomePos.GetByteArray copies exactly Length
    /// bytes from this array.
    /// </summary>
    byte[] GetByteArray();
  }

  public class ConfPrivMskDomePosTag : ConfBase, IConfPrivMskTag
  {
    public const ushort TAG_PTZ_CMD = 0x0000;
    public const byte COMMAND_moveDomeToDefinedPos = 0x00;
    public const byte COMMAND_storeCurrentDomePos = 0x01;

    private const ushort length = 12;

    public ushort Length
    {
      get { return length; }
    }

    public byte Command;
    public byte MaskId;

    /// <summary>
    /// Starts from 12 zero bytes and then writes the header and payload, so bytes 6 to 11 stay
    /// zero.
    /// </summary>
    public ConfPrivMskDomePosTag(byte command, byte maskID) : base(Enumerable.Repeat((byte)0, length).ToArray())
    {
      this.SetUInt16(0, length);
      this.SetUInt16(2, TAG_PTZ_CMD);

      this.Command = command;
      this.MaskId = maskID;
      this.m_valArr[4] = command;
      this.m_valArr[5] = maskID;
    }

    /// <summary>
    /// Copies the segment, so later writes to m_valArr leave the caller's buffer untouched; the
    /// copy keeps the segment's own length, even when Length reports 12.
    /// </summary>
    public ConfPrivMskDomePosTag(ArraySegment<byte> segment)
    {
      this.m_valArr = new byte[segment.Count];

      System.Array.Copy(segment.Array, segment.Offset, this.m_valArr, 0, segment.Count);

      this.Command = this.m_valArr[4];
      this.MaskId = this.m_valArr[5];
    }

    /// <summary>
    /// Writes the header and the public Command and MaskId fields back into the array before
    /// returning it, so field changes made after construction are included.
    /// </summary>
    public byte[] GetByteArray()
    {
      this.SetUInt16(0, length);
      this.SetUInt16(2, TAG_PTZ_CMD);

      this.m_valArr[4] = this.Command;
      this.m_valArr[5] = this.MaskId;

      return this.m_valArr;
    }
  }

  public class ConfPrivMskDomeConfig : ConfBase
  {
    /// <summary>
    /// Identifier for config tags
    /// </summary>
    public const ushort TAG = 0x0003;

    public const ushort TagLength = 12;

    /// <summary>
    /// length of the tag including Tag and Length fields.
    /// </summary>
    public ushort Length
    {
      get { return TagLength; }
    }

    /// <summary>
    /// Off (false), On (true)
    /// </summary>
    public bool DisableMasks
    {
      get { return (this.m_valArr[4] != 0); }
      set { this.m_valArr[4] = (byte)(value ? 1 : 0); }
    }

    /// <summary>
    /// Off (false), On (true)
    /// </summary>
    public bool IVABehindMask
    {
      get { return (this.m_valArr[5] != 0); }
      set { this.m_valArr[5] = (byte)(value ? 1 : 0); }
    }

    /// <summary>
    /// Off (false), On (true)
    /// </summary>
    public bool PrivMaskEnlargement
    {
      get { return (this.m_valArr[6] != 0); }
      set { this.m_valArr[6] = (byte)(value ? 1 : 0); }
    }


    public ConfPrivMskDomeConfig()
      : base(new byte[] { 0x00, (byte)TagLength, 0x00, (byte)TAG, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 })
    { 
    }

    public ConfPrivMskDomeConfig(byte[] array)
      : base(array)
    {
    }
  }

  public class ConfPrivMskDomePos : ConfBase
  {
    private List<IConfPrivMskTag> Tags = new List<IConfPrivMskTag>();

    public ConfPrivMskDomePos(byte[] array)
      : base(array)
    {
      int start = 0;
      // Each pass reads one tag header and stops at the first header that does not fit, claims
      // fewer than 4 bytes or runs past the end. Example: a 24-byte buffer holding two 12-byte PTZ
      // tags moves start from 0 to 12 to 24 and keeps two entries.
      while (start < array.Length)
      {
        int prev = start;
        if (start + 4 > array.Length) break;

        int len = this.GetUInt16(start);
        if (len < 4 || start + len > array.Length) break;

        int tag = this.GetUInt16(start + 2);

        // Only PTZ-command tags of at least 12 bytes are kept, so every wrapped tag has bytes 4
        // and 5; other tags are skipped and left out of GetByteArray's output.
        if (tag == ConfPrivMskDomePosTag.TAG_PTZ_CMD && len >= 12)
          this.Tags.Add(new ConfPrivMskDomePosTag(new ArraySegment<byte>(array, start, len)));

        start += len;

        if (prev == start) break;
      }
    }

    /// <summary>
    /// Lays out one 12-byte tag with the given id in the low tag byte, the command at byte 4 and
    /// the mask id at byte 5, and then parses it through the byte-array constructor.
    /// </summary>
    public ConfPrivMskDomePos(byte tag, byte command, byte maskid) : this(new byte[] { 0x00, 12, 0x00, tag, command, maskid, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 })
    { }

    public byte[] GetByteArray()
    {
      // The output size is the sum of the kept tag lengths, 12 bytes per tag; an empty Tags list
      // gives an empty array.
      byte[] resp = new byte[this.Tags.Sum(t => t.Length)];
      int start = 0;
      foreach (var item in this.Tags)
      {
        System.Array.Copy(item.GetByteArray(), 0, resp, start, item.Length);
        start += item.Length;
      }
      return resp;
    }
  }
}
