/*
 * Static helpers for live video: a check for a roughly 16:9 frame, a lookup of the device that
 * actually supplies a device's live stream using the configured redirect table, and the scaling of
 * a live video control to fit given bounds while keeping the video's aspect ratio. The control
 * overload of FitSize reads the video resolution and the parent width. It hands the arithmetic to
 * the float overload and resizes the control only when the computed size differs from the current
 * one.
 */
using System;
using System.Drawing;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class LiveVideoTools
    {
        /// <summary>
        /// Rounds w/h to one decimal and accepts 1.7 to 1.8. For example, 1920x1080 gives 1.777,
        /// which rounds to 1.8 and returns true, while 640x480 gives 1.3 and returns false. A zero
        /// or negative height returns false before the division.
        /// </summary>
        public static bool IsAspectRatio16x9(float w, float h)
        {
            if (h <= 0)
            {
                return false;
            }
            double aspectRatio = Math.Round((w / h), 1);
            return aspectRatio >= 1.7 && aspectRatio <= 1.8;
        }

        /// <summary>
        /// Returns the URL of the device chosen by LiveVideoDevice, so any configured redirect is
        /// followed.
        /// </summary>
        public static Url LiveVideoURL(IDevice device)
        {
            return LiveVideoDevice(device).URL;
        }

        /// <summary>
        /// Looks up a redirect in two steps: first an entry keyed by the device's exact URL ID,
        /// then an "ip:*" wildcard entry whose IP equals the device's IP address. The redirect
        /// target is found by URL ID in DeviceManager. If there is no redirect, or the target
        /// device is not known, the original device is returned. A null device returns null.
        /// </summary>
        public static IDevice LiveVideoDevice(IDevice device)
        {
            if (device == null)
            {
                return device;
            }
            var url = device;
            // If we want to redirect the VideoSource URLs, we need to check the settings
            if (Settings.Settings.RedirectVideoSourceURLs.Count > 0)
            {
                Url redirectUrl = null;
                if (!Settings.Settings.RedirectVideoSourceURLs.TryGetValue(device.URL.ID, out redirectUrl))
                {
                    // Try to find a general redirect for *:port
                    foreach (var kv in Settings.Settings.RedirectVideoSourceURLs)
                    {
                        if (kv.Key.EndsWith(":*"))
                        {
                            int colon = kv.Key.IndexOf(":*");
                            if (colon > 0)
                            {
                                string ip = kv.Key.Substring(0, colon);
                                if (device.URL.IpAddress == ip)
                                {
                                    redirectUrl = kv.Value;
                                }
                            }
                        }
                        // The first matching wildcard entry in the table's enumeration order wins.
                        if (redirectUrl != null)
                        {
                            break;
                        }
                    }
                }
                if (redirectUrl != null)
                {
                    var dev = DeviceManager.GetDeviceByUrlID(redirectUrl.ID);
                    if (dev != null)
                    {
                        url = dev;
                    }
                }
            }
            return url;
        }

        /// <summary>
        /// A maxWidth of 0 means the parent's current width is used. Without a control or a parent,
        /// the method does nothing.
        /// </summary>
        public static void FitSize(ILiveVideo liveVideo, int maxWidth, int maxHeight, int parentWidth = 0)
        {
            if (liveVideo == null)
            {
                return;
            }
            if (liveVideo.Control == null || liveVideo.Control.Parent == null)
            {
                return;
            }
            int width = 0, height = 0;
            
            if (maxWidth == 0)
            {
                maxWidth = liveVideo.Control.Parent.Width;
            }

            if (FitSize(liveVideo.VideoResolution.Width, liveVideo.VideoResolution.Height, maxWidth, maxHeight, ref width, ref height))
            {
                if (width != 0 && height != 0)
                {
                    if (liveVideo.Control.Width != width || liveVideo.Control.Height != height)
                    {
                        liveVideo.Control.MaximumSize = new Size(width, height);
                        liveVideo.Control.Size = new Size(width, height);
                        // Portrait results are undocked and centred horizontally. For example,
                        // with a parent width of 800 and a width of 300, Left becomes 250.
                        if (height > width)
                        {
                            liveVideo.Control.Dock = DockStyle.None;
                            liveVideo.Control.Left = (liveVideo.Control.Parent.Width - width) / 2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sources of 64 px or less on either side are rejected with false. A positive maxWidth
        /// always replaces the width, whether it is larger or smaller, and the height follows from
        /// the ratio. The height is then clamped to maxHeight and the width recomputed. For
        /// example, 1920x1080 with a 800x400 limit has a ratio of 1.777: first 800x450, then the
        /// clamp gives 711.1x400, and the output is 711x400.
        /// </summary>
        public static bool FitSize(float width, float height, int maxWidth, int maxHeight, ref int widthOut, ref int heightOut)
        {
            if (width <= 64 || height <= 64)
            {
                return false;
            }
            var whRatio = width / height;

            if (maxWidth > 0)
            {
                if (width > maxWidth || maxWidth > width)
                {
                    width = maxWidth;
                    height = width / whRatio;
                }
            }

            if (maxHeight > 0 && height > maxHeight)
            {
                height = maxHeight;
                width = height * whRatio;
            }

            // A final pass keeps the width and height consistent with the ratio before both are
            // truncated by the int casts.
            if (width / whRatio < height)
            {
                width = height * whRatio;
            }
            else if (height * whRatio < width)
            {
                height = width / whRatio;
            }

            widthOut = (int)width;
            heightOut = (int)height;
            return true;
        }
    }
}
