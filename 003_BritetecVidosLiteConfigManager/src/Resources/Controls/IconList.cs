/*
 * Builds and caches the 16-pixel images of the device trees in one shared ImageList, and hands out
 * the index of the image for a given state. GetDeviceInfo reduces a device to an online or offline
 * icon, status flags and a firmware update state. MapIndex packs those values and the icon set
 * into one integer key; on a miss it draws the image with CreateImage and appends it, so an index
 * once handed out stays valid. The index dictionary is also the lock for creating the list and for
 * the lookup, so trees on several threads share one list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Controls
{
    /// <summary>
    /// The shared image list of the device trees. Each combination of icon set, online state,
    /// status flags and firmware update state gets one image, made on first use. The pictures of
    /// the icon sets are blank here; the image carries a mark for the most severe state and a grey
    /// frame when the device is offline.
    /// </summary>
    public static class IconList
    {
        public static readonly Color Green = IxdalinColors2.IxdalinLightGreen_OK;

        private const int IconSize = 16;
        /// <summary>
        /// Image index by packed state key. This object is also the lock that guards creating
        /// s_list and adding images to it.
        /// </summary>
        private static readonly Dictionary<int, int> s_indexByKey = new Dictionary<int, int>();
        /// <summary>
        /// Created on the first read of List and never replaced, so an index keeps pointing at the
        /// same image for every tree that uses the list.
        /// </summary>
        private static ImageList s_list;

        public static ImageList List
        {
            get
            {
                lock (s_indexByKey)
                {
                    // Created inside the lock, so two callers arriving together on first use get
                    // the same list.
                    if (s_list == null)
                    {
                        s_list = new ImageList
                        {
                            ColorDepth = ColorDepth.Depth32Bit,
                            ImageSize = new Size(IconSize, IconSize),
                        };
                    }
                    return s_list;
                }
            }
        }

        /// <summary>
        /// Folders always use the online icon with no flags and no update state, so every folder
        /// shares one image index.
        /// </summary>
        public static int getFolderIndex()
        {
            return MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, Device.IconIndexSet.Folder, FirmwareUpdateStatus.None);
        }

        /// <summary>
        /// Like getFolderIndex but for the pool icon set; after the first call every call returns
        /// the same index.
        /// </summary>
        public static int getPoolIcon()
        {
            return MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, Device.IconIndexSet.Pool, FirmwareUpdateStatus.None);
        }

        /// <summary>
        /// Index in List of the image for that state.
        /// </summary>
        public static int MapIndex(CM_DeviceStatusIcon icon, DeviceStatusFlag flags, Device.IconIndexSet set, FirmwareUpdateStatus firmwareUpdate)
        {
            // Packs the state into one key: the set from bit 16, the flags from bit 8, the
            // firmware update from bit 1 and the icon in bit 0. With set 2, flags 3, update 1 and
            // icon 1 the key is 131072 + 768 + 2 + 1 = 131843.
            int key = ((int)set << 16) | ((int)flags << 8) | ((int)firmwareUpdate << 1) | (int)icon;
            // List is read first so the list exists before the lookup. Its getter takes the same
            // lock separately.
            ImageList list = List;
            lock (s_indexByKey)
            {
                if (!s_indexByKey.TryGetValue(key, out int index))
                {
                    // A new image goes to the end of the list, so its index is the count before
                    // the add. This class only ever appends images, so earlier indexes don't
                    // shift.
                    index = list.Images.Count;
                    list.Images.Add(CreateImage(icon, flags, set, firmwareUpdate));
                    s_indexByKey[key] = index;
                }
                return index;
            }
        }

        /// <summary>
        /// Reads the state that the device's tree icon shows.
        /// </summary>
        public static void GetDeviceInfo(IDevice device, out CM_DeviceStatusIcon icon, out DeviceStatusFlag flags, out FirmwareUpdateStatus firmwareUpdate)
        {
            // The icon is offline only when the device is unreachable and ZombieTTL is still at
            // least 1. An unreachable device with ZombieTTL 0 shows as online.
            icon = device.Status == DeviceStatus.Unreachable && device.ZombieTTL >= 1 ? CM_DeviceStatusIcon.Offline : CM_DeviceStatusIcon.Online;
            flags = DeviceStatusFlag.None;
            firmwareUpdate = FirmwareUpdateStatus.None;

            if (device.Locked)
                flags |= DeviceStatusFlag.Locked;
            if (device.TrustLevel == CMSecurity.TrustLevel.Trusted)
                flags |= DeviceStatusFlag.Trusted;

            // Messages with empty text don't count. An error type in the range Error to ErrorEnd
            // wins over a warning, so at most one of Error and Warn is set.
            Dictionary<Device.MessageType, string> messages = device.GetMessages();
            if (messages != null)
            {
                IEnumerable<Device.MessageType> shown = messages.Where(m => !string.IsNullOrEmpty(m.Value)).Select(m => m.Key);
                if (shown.Any(t => t >= Device.MessageType.Error && t <= Device.MessageType.ErrorEnd))
                    flags |= DeviceStatusFlag.Error;
                else if (shown.Any(t => t >= Device.MessageType.Warning && t <= Device.MessageType.WarningEnd))
                    flags |= DeviceStatusFlag.Warn;
            }

            IFirmwareUpdate update = device.FirmwareUpdate;
            if (update != null)
            {
                // A firmware update state not listed here keeps None and sets no FirmwareUpdate
                // flag.
                switch (update.State)
                {
                    case FirmwareUpdateState.Queued:
                        firmwareUpdate = FirmwareUpdateStatus.Queued;
                        break;
                    case FirmwareUpdateState.Running:
                    case FirmwareUpdateState.Booting:
                        firmwareUpdate = FirmwareUpdateStatus.Running;
                        break;
                    case FirmwareUpdateState.Done:
                        firmwareUpdate = FirmwareUpdateStatus.Completed;
                        break;
                    case FirmwareUpdateState.Error:
                    case FirmwareUpdateState.Aborted:
                        firmwareUpdate = FirmwareUpdateStatus.Failed;
                        break;
                }
                if (firmwareUpdate != FirmwareUpdateStatus.None)
                    flags |= DeviceStatusFlag.FirmwareUpdate;
            }
        }

        /// <summary>
        /// Class attribute of a device in the device list XML: its icon set, lower case.
        /// </summary>
        public static string GetIconClass(IDevice device)
        {
            // For example, an icon set named Folder gives "folder". Invariant lower casing gives
            // the same class in every culture.
            return device.IconSet.ToString().ToLowerInvariant();
        }

        private static Image CreateImage(CM_DeviceStatusIcon icon, DeviceStatusFlag flags, Device.IconIndexSet set, FirmwareUpdateStatus firmwareUpdate)
        {
            // The bitmap starts fully transparent. Only the grey frame and the state mark are
            // drawn on it; the icon set adds nothing to the picture.
            Bitmap bitmap = new Bitmap(IconSize, IconSize);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                if (icon == CM_DeviceStatusIcon.Offline)
                {
                    using (Pen pen = new Pen(IxdalinColors2.IxdalinLightGray))
                    {
                        // Width and height are IconSize - 1 because DrawRectangle covers one pixel
                        // more than its size. The frame therefore runs along pixels 0 to 15 of the
                        // 16-pixel bitmap.
                        g.DrawRectangle(pen, 0, 0, IconSize - 1, IconSize - 1);
                    }
                }

                // Only one mark is drawn, for the most severe state. A failed update or an error
                // is red, then a warning, then locked, then a queued or running update. A
                // completed update, Trusted or no flag gives no mark.
                Color? mark = null;
                if ((flags & DeviceStatusFlag.Error) != 0 || firmwareUpdate == FirmwareUpdateStatus.Failed)
                    mark = IxdalinColors2.IxdalinRed_Error;
                else if ((flags & DeviceStatusFlag.Warn) != 0)
                    mark = IxdalinColors2.IxdalinYellow_Warning;
                else if ((flags & DeviceStatusFlag.Locked) != 0)
                    mark = IxdalinColors2.IxdalinDarkGray;
                else if (firmwareUpdate == FirmwareUpdateStatus.Queued || firmwareUpdate == FirmwareUpdateStatus.Running)
                    mark = IxdalinColors2.IxdalinLightBlue;
                if (mark.HasValue)
                {
                    using (SolidBrush brush = new SolidBrush(mark.Value))
                    {
                        // A 6-pixel dot in the bottom-right corner, from pixel 9 to pixel 15.
                        g.FillEllipse(brush, IconSize - 7, IconSize - 7, 6, 6);
                    }
                }
            }
            // The bitmap is not disposed here, because MapIndex adds it to the image list.
            return bitmap;
        }
    }
}
