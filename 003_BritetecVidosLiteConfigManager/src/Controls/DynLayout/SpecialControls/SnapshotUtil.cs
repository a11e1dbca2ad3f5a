/*
 * Builds per-camera folder and snapshot file paths, and captures a live-video snapshot into that
 * folder and checks the result. FindCamPath is the base of every path; GetSnapshotPath and
 * GetSnapshotFile wrap it, and GetSnapshotAsync and DeleteSnapshot use the resulting file path.
 * Resolving a camera path can rename a folder from the older naming scheme to the current one, so
 * any call here may touch the file system. A null camera maps to the temporary folder instead of a
 * per-camera folder.
 */
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Ixdalin.VideoSDK.MediaDatabase;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Drawing;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls
{
    class SnapshotUtil
    {
        /// <summary>
        /// Outcome of GetSnapshotAsync. Success is true only when a snapshot was saved and loaded
        /// with both sides over 64 pixels. Path is the target file even when Success is false.
        /// </summary>
        internal class SnapshotTaskResult
        {
            internal bool Success;
            internal string Path;

            public SnapshotTaskResult(bool Success, string Path)
            {
                this.Success = Success;
                this.Path = Path;
            }
        }

        /// <summary>
        /// Returns a builder holding "&lt;base&gt;\&lt;MAC&gt;", with "-&lt;ID&gt;" appended for
        /// IDs above 1. For example, ID 3 gives "&lt;base&gt;\&lt;MAC&gt;-3" and ID 1 gives
        /// "&lt;base&gt;\&lt;MAC&gt;". The folder is not created here and may not exist on return.
        /// </summary>
        public static StringBuilder FindCamPath(Camera cam)
        {
            StringBuilder builderPath = new StringBuilder();
            string camPath = Config.CameraTrainerPath;

            if (cam == null)
            {
                camPath = Config.GetTmpPath();
            }

            builderPath.Append(camPath);
            builderPath.Append("\\");

            if (cam == null)
            {
                return builderPath;
            }

            // Keeps a copy of the base part so the older-format name can be built if the MAC-based
            // folder is missing.
            StringBuilder builderPath2 = new StringBuilder();
            builderPath2.Append(builderPath);
            builderPath.Append(cam.Device.MacAddress);

            if (cam.ID > 1)
            {
                builderPath.Append("-");
                builderPath.Append(cam.ID);
            }

            string path = builderPath.ToString();

            if (!Directory.Exists(path))
            {
                // try identifing the older path format
                builderPath2.Append(cam.Device.URL.ID.Replace(':', '.'));

                if (cam.ID > 1)
                {
                    builderPath2.Append("-");
                    builderPath2.Append(cam.ID);
                }

                string path2 = builderPath2.ToString();

                // The move is only attempted when the new-format folder is absent, so it never
                // targets an existing folder. Other IO failures are not caught here.
                if (Directory.Exists(path2))
                {
                    // if old format is identifed, simply rename the directory to the new format
                    Directory.Move(path2, path);
                }
            }

            return builderPath;
        }

        internal static string GetSnapshotPath(Camera cam)
        {
            StringBuilder builderPath = FindCamPath(cam);

            if (builderPath == null)
            {
                return string.Empty;
            }

            return builderPath.ToString();
        }

        internal static string GetSnapshotFile(Camera cam)
        {
            StringBuilder builderPath = new StringBuilder();
            builderPath.Append(GetSnapshotPath(cam));
            builderPath.Append("\\snap.bmp");

            return builderPath.ToString();
        }

        internal static void DeleteSnapshot(Camera cam)
        {
            // Best-effort removal: any exception from the existence check or the delete is
            // swallowed.
            string snappath = SnapshotUtil.GetSnapshotFile(cam);

            try
            {
                if (File.Exists(snappath))
                {
                    File.Delete(snappath);
                }
            }
            catch (Exception)
            { }
        }

        internal static async Task<SnapshotUtil.SnapshotTaskResult> GetSnapshotAsync(Camera cam, ILiveVideo video)
        {
            string snappath = SnapshotUtil.GetSnapshotFile(cam);
            string snapPath = SnapshotUtil.GetSnapshotPath(cam);

            // A new camera may not have a folder yet, and SaveSnapshot writes into it.
            if (!Directory.Exists(snapPath))
            {
                Directory.CreateDirectory(snapPath);
            }

            // remove existing snapshot
            if (File.Exists(snappath))
            {
                // Deleting first ensures that an image found afterwards came from this
                // SaveSnapshot call and not an earlier one. Unlike in DeleteSnapshot, a failure
                // here reaches the awaiting caller.
                File.Delete(snappath);
            }

            bool ok = false;

            if (await video.SaveSnapshot(snappath))
            {
                try
                {
                    Image image = Image.FromFile(snappath);
                    // A tiny image counts as a failed capture. For example, 64x480 fails because
                    // 64 is not greater than 64. A file that cannot be loaded also leaves ok
                    // false.
                    ok = (image.Width > 64) && (image.Height > 64);
                    image.Dispose();
                }
                catch (Exception)
                { }
            }

            return new SnapshotUtil.SnapshotTaskResult(ok, snappath);
        }
    }
}
