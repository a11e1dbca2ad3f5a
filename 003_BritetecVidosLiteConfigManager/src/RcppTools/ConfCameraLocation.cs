/*
 * Reads and writes the tagged item lists of camera position, orientation and surrounding.
 * ConfCameraLocationItems does the byte work: Parse splits a payload into (tag, values) pairs,
 * Create builds one item back, and the three item classes hold the values as strings and write
 * them again with GetByteArray. Each GetValueViewItems parses a raw value and turns it into
 * expanded "Item" tree nodes. ConfCameraPositionOptions and ConfSensorOrientation build on
 * ConfBase, and the latter parses its own records with 16-bit tags and 32-bit values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>
    /// Camera position, orientation and surrounding (CONF_CAMERA_POSITION_CURRENT, ..._ORIENT,
    /// CONF_CAMERA_SURROUNDING). The payload is a list of items, each [length u16, counting the
    /// 3-byte header][tag u8][values], big-endian; the values of a *String tag are ASCII numbers,
    /// each ended by a zero byte.
    /// </summary>
    public static class ConfCameraLocationItems
    {
        /// <summary>
        /// Walks the items one after another and keeps those read before the first bad header; a
        /// null array gives an empty list. Example: 00 07 01 31 00 32 00 has length 7 and tag 1,
        /// and its payload "1\02\0" gives the values ["1","2"].
        /// </summary>
        public static List<KeyValuePair<byte, string[]>> Parse(byte[] arr)
        {
            List<KeyValuePair<byte, string[]>> items = new List<KeyValuePair<byte, string[]>>();
            int pos = 0;
            // An item needs at least its 3 header bytes; one or two bytes left at the end are
            // ignored.
            while (arr != null && pos + 3 <= arr.Length)
            {
                int length = (arr[pos] << 8) | arr[pos + 1];
                // A length below 3 would leave pos where it is and loop for ever, or give a
                // negative payload length; a length past the end means the item is cut off.
                if (length < 3 || pos + length > arr.Length)
                {
                    break;
                }
                string payload = Encoding.ASCII.GetString(arr, pos + 3, length - 3);
                // Trimming all trailing zeros drops empty values at the end ("1\0\0" gives ["1"]),
                // while an empty value inside is kept ("\01\0" gives ["","1"]).
                string[] values = payload.Length == 0 ? new string[0] : payload.TrimEnd('\0').Split('\0');
                items.Add(new KeyValuePair<byte, string[]>(arr[pos + 2], values));
                pos += length;
            }
            return items;
        }

        /// <summary>
        /// Ends each value with a zero byte, writes null as an empty value and counts the 3 header
        /// bytes in the length. Create(1, "1", "2") gives 00 07 01 31 00 32 00, which Parse reads
        /// back as the same tag and values.
        /// </summary>
        public static byte[] Create(byte tag, params string[] values)
        {
            byte[] payload = Encoding.ASCII.GetBytes(string.Concat(values.Select(v => (v ?? string.Empty) + "\0")));
            int length = payload.Length + 3;
            return new byte[] { (byte)(length >> 8), (byte)length, tag }.Concat(payload).ToArray();
        }

        /// <summary>
        /// Returns an empty string for a value the item did not send, so items with too few values
        /// still fill every field.
        /// </summary>
        public static string Value(string[] values, int index)
        {
            return index < values.Length ? values[index] : string.Empty;
        }

        /// <summary>
        /// Makes one expanded "Item" node per item; the fields delegate supplies its child nodes
        /// and must accept the item type the caller passes.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(IEnumerable<object> items, Func<object, ValueViewItem[]> fields)
        {
            List<ValueViewItem> result = new List<ValueViewItem>();
            foreach (object item in items)
            {
                ValueViewItem node = new ValueViewItem("Item", "");
                node.Expand = true;
                node.Nodes = fields(item).ToList();
                result.Add(node);
            }
            return result;
        }
    }

    public class ConfCameraPositionItem
    {
        public ConfCameraPositionTagEn Tag { get; set; }
        public string XString { get; set; } = string.Empty;
        public string YString { get; set; } = string.Empty;
        public string ZString { get; set; } = string.Empty;
        public string LatitudeString { get; set; } = string.Empty;
        public string LongitudeString { get; set; } = string.Empty;
        public string HeightString { get; set; } = string.Empty;

        /// <summary>
        /// Writes only the values that belong to the tag; any other tag is written as a bare 3-byte
        /// item.
        /// </summary>
        public byte[] GetByteArray()
        {
            switch (Tag)
            {
                case ConfCameraPositionTagEn.LocalString:
                    return ConfCameraLocationItems.Create((byte)Tag, XString, YString, ZString);
                case ConfCameraPositionTagEn.Wgs1984String:
                    return ConfCameraLocationItems.Create((byte)Tag, LatitudeString, LongitudeString, HeightString);
                default:
                    return ConfCameraLocationItems.Create((byte)Tag);
            }
        }
    }

    public class ConfCameraPosition
    {
        public List<ConfCameraPositionItem> Items { get; } = new List<ConfCameraPositionItem>();

        public ConfCameraPosition(byte[] arr)
        {
            foreach (KeyValuePair<byte, string[]> raw in ConfCameraLocationItems.Parse(arr))
            {
                // The byte is cast to the enum unchecked, so an unknown tag is kept with empty
                // strings and written back with no values.
                ConfCameraPositionItem item = new ConfCameraPositionItem { Tag = (ConfCameraPositionTagEn)raw.Key };
                if (item.Tag == ConfCameraPositionTagEn.LocalString)
                {
                    item.XString = ConfCameraLocationItems.Value(raw.Value, 0);
                    item.YString = ConfCameraLocationItems.Value(raw.Value, 1);
                    item.ZString = ConfCameraLocationItems.Value(raw.Value, 2);
                }
                else if (item.Tag == ConfCameraPositionTagEn.Wgs1984String)
                {
                    item.LatitudeString = ConfCameraLocationItems.Value(raw.Value, 0);
                    item.LongitudeString = ConfCameraLocationItems.Value(raw.Value, 1);
                    item.HeightString = ConfCameraLocationItems.Value(raw.Value, 2);
                }
                Items.Add(item);
            }
        }

        /// <summary>
        /// The first item with this tag, or null; later items with the same tag are never returned.
        /// </summary>
        public ConfCameraPositionItem GetItem(ConfCameraPositionTagEn tag)
        {
            return Items.FirstOrDefault(i => i.Tag == tag);
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return ConfCameraLocationItems.GetValueViewItems(new ConfCameraPosition(value).Items, o =>
            {
                ConfCameraPositionItem i = (ConfCameraPositionItem)o;
                return new[] { new ValueViewItem("Tag", i.Tag), new ValueViewItem("X", i.XString), new ValueViewItem("Y", i.YString), new ValueViewItem("Z", i.ZString),
                    new ValueViewItem("Latitude", i.LatitudeString), new ValueViewItem("Longitude", i.LongitudeString), new ValueViewItem("Height", i.HeightString) };
            });
        }
    }

    public class ConfCameraOrientationItem
    {
        public OrientationCalibrationTagEn Tag { get; set; }
        public string PanString { get; set; } = string.Empty;
        public string TiltString { get; set; } = string.Empty;
        public string RollString { get; set; } = string.Empty;

        public byte[] GetByteArray()
        {
            switch (Tag)
            {
                case OrientationCalibrationTagEn.PanOnlyString:
                    return ConfCameraLocationItems.Create((byte)Tag, PanString);
                case OrientationCalibrationTagEn.FullSupportString:
                    return ConfCameraLocationItems.Create((byte)Tag, PanString, TiltString, RollString);
                default:
                    return ConfCameraLocationItems.Create((byte)Tag);
            }
        }
    }

    public class ConfCameraOrientation
    {
        public List<ConfCameraOrientationItem> Items { get; } = new List<ConfCameraOrientationItem>();

        public ConfCameraOrientation(byte[] arr)
        {
            foreach (KeyValuePair<byte, string[]> raw in ConfCameraLocationItems.Parse(arr))
            {
                // Fills pan, tilt and roll for every tag; a PanOnlyString item with one value
                // leaves tilt and roll empty, and GetByteArray writes only pan for it again.
                Items.Add(new ConfCameraOrientationItem
                {
                    Tag = (OrientationCalibrationTagEn)raw.Key,
                    PanString = ConfCameraLocationItems.Value(raw.Value, 0),
                    TiltString = ConfCameraLocationItems.Value(raw.Value, 1),
                    RollString = ConfCameraLocationItems.Value(raw.Value, 2),
                });
            }
        }

        public ConfCameraOrientationItem GetItem(OrientationCalibrationTagEn tag)
        {
            return Items.FirstOrDefault(i => i.Tag == tag);
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return ConfCameraLocationItems.GetValueViewItems(new ConfCameraOrientation(value).Items, o =>
            {
                ConfCameraOrientationItem i = (ConfCameraOrientationItem)o;
                return new[] { new ValueViewItem("Tag", i.Tag), new ValueViewItem("Pan", i.PanString), new ValueViewItem("Tilt", i.TiltString), new ValueViewItem("Roll", i.RollString) };
            });
        }
    }

    public class ConfCameraSurroundingItem
    {
        public ConfCameraSurroundingTagEn Tag { get; set; }
        public string ElevationString { get; set; } = string.Empty;

        public byte[] GetByteArray()
        {
            return Tag == ConfCameraSurroundingTagEn.ParallelString ? ConfCameraLocationItems.Create((byte)Tag, ElevationString) : ConfCameraLocationItems.Create((byte)Tag);
        }
    }

    public class ConfCameraSurrounding
    {
        public List<ConfCameraSurroundingItem> Items { get; } = new List<ConfCameraSurroundingItem>();

        public ConfCameraSurrounding(byte[] arr)
        {
            foreach (KeyValuePair<byte, string[]> raw in ConfCameraLocationItems.Parse(arr))
            {
                // The first value is taken as elevation whatever the tag, though only
                // ParallelString writes it back.
                Items.Add(new ConfCameraSurroundingItem { Tag = (ConfCameraSurroundingTagEn)raw.Key, ElevationString = ConfCameraLocationItems.Value(raw.Value, 0) });
            }
        }

        public ConfCameraSurroundingItem GetItem(ConfCameraSurroundingTagEn tag)
        {
            return Items.FirstOrDefault(i => i.Tag == tag);
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return ConfCameraLocationItems.GetValueViewItems(new ConfCameraSurrounding(value).Items, o =>
            {
                ConfCameraSurroundingItem i = (ConfCameraSurroundingItem)o;
                return new[] { new ValueViewItem("Tag", i.Tag), new ValueViewItem("Elevation", i.ElevationString) };
            });
        }
    }

    /// <summary>What a camera supports for its location (CONF_CAMERA_POSITION_OPTIONS): one byte each.</summary>
    public class ConfCameraPositionOptions : ConfBase, IValueView, IReflectionAware
    {
        /// <summary>
        /// Pairs of display text and the property name that supplies the value, in display order.
        /// </summary>
        public string[,] VVItems
        {
            get
            {
                return new string[,] { { "Local cartesian coordinate system", "LocalCartesianCoordinateSystem" },
                    { "WGS 1984 coordinate system", "Wgs1984CoordinateSystem" }, { "Orientation calibration", "OrientationCalibration" } };
            }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfCameraPositionOptions), new ConfCameraPositionOptions(value));
        }

        public ConfCameraPositionOptions(byte[] arr) : base(arr)
        {
        }

        /// <summary>
        /// Read at positions 0, 1 and 2 of the value, one byte each as the class summary says.
        /// </summary>
        public bool LocalCartesianCoordinateSystem { get { return GetBool(0); } }
        public bool Wgs1984CoordinateSystem { get { return GetBool(1); } }
        public OrientationCalibrationEn OrientationCalibration { get { return (OrientationCalibrationEn)GetByte(2); } }
    }

    /// <summary>Sensor orientation (pan, tilt, roll, ...): records [length u16][tag u16][u32 values].</summary>
    public class ConfSensorOrientation : ConfBase
    {
        public Dictionary<SensorOrientationTagEn, SensorOrientationItem> Items { get; } = new Dictionary<SensorOrientationTagEn, SensorOrientationItem>();

        /// <summary>
        /// Unlike the items above, a record here has a 16-bit length that includes its 4-byte
        /// header, a 16-bit tag and big-endian 32-bit values. Example: 00 0C 00 01 followed by 8
        /// bytes is tag 1 with two values, after which pos moves 8 bytes on; a later record with
        /// the same tag replaces the earlier one.
        /// </summary>
        public ConfSensorOrientation(byte[] arr) : base(arr)
        {
            int pos = 0;
            while (arr != null && pos + 4 <= arr.Length)
            {
                // pos is passed by ref, and the checks below count it as already past the 4-byte
                // header.
                int length = GetUInt16(arr, ref pos);
                SensorOrientationTagEn tag = (SensorOrientationTagEn)GetUInt16(arr, ref pos);
                // A length below 4 is no valid record, and a length past the end means the record
                // is cut off; parsing stops there and keeps what it has.
                if (length < 4 || pos + length - 4 > arr.Length)
                {
                    break;
                }
                SensorOrientationItem item = new SensorOrientationItem();
                // Takes whole 4-byte values only; one to three bytes left over in a record are
                // skipped, since pos still moves by the full record length.
                for (int i = pos; i + 4 <= pos + length - 4; i += 4)
                {
                    item.Values.Add((uint)((arr[i] << 24) | (arr[i + 1] << 16) | (arr[i + 2] << 8) | arr[i + 3]));
                }
                Items[tag] = item;
                pos += length - 4;
            }
        }
    }

    public class SensorOrientationItem
    {
        public List<uint> Values { get; } = new List<uint>();
    }
}
