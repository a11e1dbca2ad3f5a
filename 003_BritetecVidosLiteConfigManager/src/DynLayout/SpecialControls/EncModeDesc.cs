/*
 * Decodes a fixed-layout binary encoder-mode record from a byte segment and turns it into a
 * readable label. The constructor reads each field at a fixed offset through GetUInt and GetBool.
 * ToString first decides between free running, copy, off or a resolution mode. For a resolution
 * mode it builds a key from Flags, Roi, Crop and Skip, looks up a template in one of two tables
 * and fills in %skip, %res and %mpres. The megapixel text comes from the rounding in the static
 * GetResolutionMP.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class EncModeDesc
    {
        /// <summary>
        /// Minimum segment length the constructor accepts; the fields it reads occupy only the
        /// first 22 bytes of it.
        /// </summary>
        public const int Size = 36;
        public uint EncBaseModeId;
        public uint Height;
        public uint Width;
        public bool Copy;
        public bool SD;
        public bool SdFramerateDependent;
        public bool Crop;
        public byte Skip;
        public bool Roi;
        public bool Ptz;
        public bool DualStream;
        public bool Exclusive;
        public byte Flags;

        /// <summary>
        /// Returns its argument unchanged, so every template below is used exactly as written.
        /// </summary>
        static string tr(string text)
        {
            return text;
        }

        /// <summary>
        /// Templates used when includeRes is true; %res becomes the WIDTHxHEIGHT text or "SD",
        /// %mpres the megapixel name and %skip the Skip value.
        /// </summary>
        Dictionary<string, string> EncCodec = new Dictionary<string, string> {
                    { "enc_codec_res_sd", tr("SD") },
                    { "enc_codec_balanced", tr("%res (%mpres balanced)") },
                    { "enc_codec_balanced_crop", tr("%res (%mpres balanced), cropped") },
                    { "enc_codec_balanced_skip", tr("%res (%mpres balanced), 1/%skip fps, cropped") },
                    { "enc_codec_balanced_crop_skip", tr("%res (%mpres balanced), cropped") },
                    { "enc_codec_roi", tr("%res (%mpres ROI)") },
                    { "enc_codec_crop", tr("%res (%mpres cropped)") },
                    { "enc_codec_skip", tr("%res (%mpres max. 1/%skip fps)") },
                    { "enc_codec_roi_crop", tr("%res (%mpres cropped, ROI)") },
                    { "enc_codec_roi_skip", tr("%res (%mpres max. 1/%skip fps, ROI)") },
                    { "enc_codec_roi_crop_skip", tr("%res (%mpres max. 1/%skip fps, cropped, ROI)") },
                    { "enc_codec_crop_skip", tr("%res (%mpres max. 1/%skip fps, cropped)") }
                };

        /// <summary>
        /// Same keys as EncCodec but without the %res placeholder, used when includeRes is false.
        /// </summary>
        Dictionary<string, string> EncCodecNoRes = new Dictionary<string, string> {
                    { "enc_codec_res_sd", tr("SD") },
                    { "enc_codec_balanced", tr("%mpres balanced") },
                    { "enc_codec_balanced_crop", tr("%mpres balanced, cropped") },
                    { "enc_codec_balanced_skip", tr("%mpres balanced, 1/%skip fps, cropped")},
                    { "enc_codec_balanced_crop_skip", tr("%mpres balanced, cropped")},
                    { "enc_codec_roi", tr("%mpres ROI") },
                    { "enc_codec_crop", tr("%mpres cropped") },
                    { "enc_codec_skip", tr("%mpres max. 1/%skip fps") },
                    { "enc_codec_roi_crop", tr("%mpres cropped, ROI") },
                    { "enc_codec_roi_skip", tr("%mpres max. 1/%skip fps, ROI") },
                    { "enc_codec_roi_crop_skip", tr("%mpres max. 1/%skip fps, cropped, ROI") },
                    { "enc_codec_crop_skip", tr("%mpres max. 1/%skip fps, cropped") }
                };

        /// <summary>
        /// If the segment is shorter than Size, the constructor returns early and every field keeps
        /// its default of zero or false.
        /// </summary>
        public EncModeDesc(ArraySegment<byte> seg)
        {
            if (seg.Count < Size)
                return;

            EncBaseModeId = GetUInt(seg, 0, 4);
            Height = GetUInt(seg, 4, 4);
            Width = GetUInt(seg, 8, 4);
            Copy = GetBool(seg, 12);
            SD = GetBool(seg, 13);
            SdFramerateDependent = GetBool(seg, 14);
            Crop = GetBool(seg, 15);

            // Skip is a raw byte count, not a flag; ToString treats only values above 1 as frame
            // skipping.
            Skip = seg.Array[seg.Offset + 16];
            Roi = GetBool(seg, 17);
            Ptz = GetBool(seg, 18);
            DualStream = GetBool(seg, 19);
            Exclusive = GetBool(seg, 20);


            // Only bit 0 of Flags is tested, in ToString, where it selects the balanced templates.
            Flags = seg.Array[seg.Offset + 21];

        }

        /// <summary>
        /// For example, 640x480 gives 0.3072, which "0.#" formats as "0.3MP".
        /// </summary>
        public static string ResolutionName(uint width, uint height)
        {
            return GetResolutionMP(width, height).ToString("0.#") + "MP";
        }

        /// <summary>
        /// Snaps near-whole megapixel values: 1920x1080 gives 2.0736, fraction 0.0736 &lt;= 0.09,
        /// so 2; 1280x720 gives 0.9216, fraction &gt;= 0.9, so 1; other values are returned
        /// unrounded.
        /// </summary>
        public static float GetResolutionMP(uint width, uint height)
        {
            float res = (float)(width * height) / 1000000;
            int ires = (int)res;
            double fres = res - ires;
            // A zero integer part with a tiny fraction returns 0.1 instead of 0, so 0x0 yields
            // "0.1MP".
            if (fres <= 0.09)
            {
                if (ires == 0)
                    return 0.1f;
                return ires;
            }
            if (fres >= 0.9)
                return ires + 1;
            return res;
        }

        string ResolutionName()
        {
            return ResolutionName(Width, Height);
        }

        /// <summary>
        /// The checks run in a fixed order: all-ones size, then Copy, then off, then resolution
        /// formatting. This means Copy is ignored when both dimensions are uint.MaxValue. modeName
        /// is appended only in the resolution case.
        /// </summary>
        public string ToString(string modeName = null, bool includeRes=false)
        {
            string AsString = "";
            // This local shadows the field, so the lookups below read whichever table includeRes
            // selected.
            var EncCodec = includeRes ? this.EncCodec : this.EncCodecNoRes;
            if (Width == uint.MaxValue && Height == uint.MaxValue)
            { // "Free running" (or copy Stream 1 for secondary encoder stream)
                AsString = tr("Free running");
            } else if (Copy) 
            { 
                AsString = tr("Copy Stream 1");
            } 
            else if (!SD && Width == 0 && Height == 0) 
            {
                AsString = tr("Off");
            } 
            else 
            {
                var WidthHeight = string.Format("{0}x{1}", Width, Height);
                var ResMP = this.ResolutionName();

                // A zero-size SD mode shows the "SD" template text in place of the dimensions,
                // while ResMP still reads "0.1MP".
                if (SD && Width == 0 && Height == 0) 
                {
                    WidthHeight = EncCodec["enc_codec_res_sd"];
                }

                // The balanced bit takes precedence over Roi and Crop; only Skip changes the key,
                // giving "enc_codec_balanced" or "enc_codec_balanced_skip".
                if ((Flags & 1) > 0)
                { 
                    string name = "enc_codec_balanced";
                    // For example, Skip = 2 makes the key "enc_codec_balanced_skip", and "%skip"
                    // is replaced with "2".
                    if (Skip > 1)
                    {
                        name += "_skip";
                    }
                    string format;
                    if (EncCodec.TryGetValue(name, out format))
                    {
                        AsString = format.Replace("%skip", Skip.ToString());
                        // The replacement target includes the trailing space only when the
                        // substitute is empty, so no double space is left behind.
                        AsString = AsString.Replace(WidthHeight.Length > 0 ? "%res" : "%res ", WidthHeight);
                        AsString = AsString.Replace(ResMP.Length > 0? "%mpres":"%mpres ", ResMP);
                    }
                } 
                else if (Roi || Crop || Skip > 1)
                { 
                    // The key is built in the order roi, crop, then skip, which matches the table keys.
                    // "enc_codec" alone is never looked up, because this branch needs Roi, Crop or Skip
                    // > 1.
                    string name = "enc_codec";
                    if (Roi)
                    {
                        name += "_roi";
                    }
                    if (Crop)
                    {
                        name += "_crop";
                    }
                    if (Skip > 1)
                    {
                        name += "_skip";
                    }

                    string format;
                    if (EncCodec.TryGetValue(name, out format))
                    {
                        AsString = format.Replace("%skip", Skip.ToString());
                        AsString = AsString.Replace(WidthHeight.Length > 0 ? "%res" : "%res ", WidthHeight);
                        AsString = AsString.Replace(ResMP.Length>0?"%mpres":"%mpres ", ResMP);
                    }
                }
                else if (string.IsNullOrEmpty(ResMP))
                {
                    AsString = WidthHeight;
                } 
                else if (includeRes)
                {
                    AsString = string.Format("{0} ({1})", WidthHeight, ResMP);
                } 
                else
                {
                    AsString = ResMP;
                }
                // For example, "1920x1080 (2MP)" with modeName "H.264" becomes "1920x1080 (2MP)
                // H.264".
                if (!string.IsNullOrEmpty(modeName))
                {
                    AsString = string.Format("{0} {1}", AsString, modeName);
                }
            }
            return AsString;
        }

        /// <summary>
        /// Reads the byte at pos relative to the segment's offset; the ToBool conversion rule lives
        /// in ConvertArray.
        /// </summary>
        bool GetBool(ArraySegment<byte> seg, int pos)
        {
            return Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToBool(seg.Array, seg.Offset + pos);
        }

        /// <summary>
        /// len selects the width of the read: 1 reads the raw byte, while 2 and 4 defer to
        /// ConvertArray for byte order.
        /// </summary>
        uint GetUInt(ArraySegment<byte> seg, int pos, int len)
        {
            switch (len)
            {
                case 1:
                    return (uint)seg.Array[seg.Offset + pos];
                case 2:
                    return Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToUInt16(seg.Array, seg.Offset + pos);
                case 4:
                    return Britetec.VidosLite.ConfigManager.Utility.ConvertArray.ToUInt32(seg.Array, seg.Offset + pos);
                // Any other length yields 0 rather than throwing.
                default:
                    return 0;
            }
        }


    }
}
