using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// File and folder helpers. None of them throws: a failure gives false or an empty string and,
    /// when showError is set, a message box with the reason.
    /// </summary>
    public static class PathFileTools
    {
        /// <summary>
        /// Characters a Windows file name must not hold, besides the control characters.
        /// </summary>
        private const string IllegalChars = "\"<>|:*?\\/";

        private static void ShowError(bool showError, string message)
        {
            if (showError)
                System.Windows.Forms.MessageBox.Show(message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

        private static bool IsIllegal(char c)
        {
            return c < ' ' || IllegalChars.IndexOf(c) >= 0;
        }

        /// <summary>
        /// Creates the folder and its parents; true when it exists afterwards.
        /// </summary>
        public static bool CreateDirectory(string path, bool showError)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                ShowError(showError, string.Format("Cannot create folder \"{0}\": {1}", path, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Deletes the folder with everything in it; a missing folder counts as deleted.
        /// </summary>
        public static bool DeleteDirectory(string path, bool showError)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                return true;
            }
            catch (Exception ex)
            {
                ShowError(showError, string.Format("Cannot delete folder \"{0}\": {1}", path, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Deletes what the folder holds and keeps the folder; entries in use stay.
        /// </summary>
        public static void ClearDirectory(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return;
            var dir = new DirectoryInfo(path);
            foreach (FileInfo file in dir.GetFiles())
            {
                try { file.Delete(); }
                catch (Exception) { }
            }
            foreach (DirectoryInfo sub in dir.GetDirectories())
            {
                try { sub.Delete(true); }
                catch (Exception) { }
            }
        }

        public static bool DeleteFile(string fileName, bool showError)
        {
            try
            {
                File.Delete(fileName);
                return true;
            }
            catch (Exception ex)
            {
                ShowError(showError, string.Format("Cannot delete file \"{0}\": {1}", fileName, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Copies a file, replacing the target.
        /// </summary>
        public static bool CopyFile(string source, string target, bool showError)
        {
            try
            {
                File.Copy(source, target, true);
                return true;
            }
            catch (Exception ex)
            {
                ShowError(showError, string.Format("Cannot copy file \"{0}\" to \"{1}\": {2}", source, target, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Adds the files of the folder that match the pattern to files, with their full path.
        /// </summary>
        public static bool GetFiles(List<string> files, string path, string searchPattern, bool recursive, bool showError)
        {
            try
            {
                files.AddRange(Directory.GetFiles(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
                return true;
            }
            catch (Exception ex)
            {
                ShowError(showError, string.Format("Cannot read folder \"{0}\": {1}", path, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// The name after the last '\' or '/', e.g. "C:\a\b.txt" gives "b.txt", or "b" without
        /// the extension.
        /// </summary>
        public static string GetFileName(string fileName, bool withExtension = true)
        {
            string name = fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            int dot = name.LastIndexOf('.');
            return (withExtension || dot <= 0) ? name : name.Substring(0, dot);
        }

        /// <summary>
        /// The folder part of a file name, without the last separator: "a/b/c.txt" gives "a/b" and
        /// a bare name gives "". With fullPath a relative name is first resolved against the current
        /// folder.
        /// </summary>
        public static string GetPath(string fileName, bool fullPath, bool showError)
        {
            try
            {
                if (fullPath)
                    fileName = Path.GetFullPath(fileName);
                int pos = fileName.LastIndexOfAny(new[] { '\\', '/' });
                return pos > 0 ? fileName.Substring(0, pos) : "";
            }
            catch (Exception ex)
            {
                ShowError(showError, string.Format("Invalid path \"{0}\": {1}", fileName, ex.Message));
                return "";
            }
        }

        /// <summary>
        /// Puts replacement in place of each character a file name must not hold.
        /// </summary>
        public static string ReplaceIllegalChars(string name, char replacement)
        {
            return new string(name.Select(c => IsIllegal(c) ? replacement : c).ToArray());
        }

        /// <summary>
        /// Writes each character a file name must not hold, and '%' itself, as '%' and two hex
        /// digits, so different names stay different: "a:b" gives "a%3Ab".
        /// </summary>
        public static string EncodeIllegalChars(string name)
        {
            var sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (IsIllegal(c) || c == '%')
                    sb.Append('%').Append(((int)c).ToString("X2"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
