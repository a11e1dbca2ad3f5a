/*
 * File helpers that report failure through return values rather than exceptions. They cover
 * lookups by pattern and name prefix, parsing of separated text files, whole-file reads into a
 * ReadResult, writes from text, bytes or a stream, deletion, and Windows Forms save and open
 * dialogs. Most methods catch all exceptions and turn them into an empty result, false, or an
 * error message string; ParseTextFile logs instead. The dialog helpers only return the chosen
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Britetec.Util;
using System.Linq;

using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class FileTools
    {
        /// <summary>
        /// Looks up text in the "FileTools" translation context for user-facing messages.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("FileTools", text);
        }

		/// <summary>
		/// Returns the bare name, not the full path, of the first file that matches a pattern and
		/// starts with filePrefix. path and filePrefix must be non-null. Empty ones, a null pattern
		/// array, no match, or any I/O error such as a missing directory all give "".
		/// </summary>
		public static string GetFile(string path, string[] searchPattern, string filePrefix)
		{
			if (path.Length == 0 || searchPattern == null || filePrefix.Length == 0)
	        {
		        return "";
	        }

            try
			{
				 DirectoryInfo directory = new DirectoryInfo(path);

				// Patterns are tried in array order, so a match for an earlier pattern wins over a
				// later one.
				foreach (string currSearchPattern in searchPattern)
				{
					FileInfo[] files = directory.GetFiles(currSearchPattern);
					foreach (FileInfo file in files)
					{
						if (file.Name.StartsWith(filePrefix))
						{
							return file.Name;
						}
					}
				}
            }
            catch
            {
            }

			return "";
        }

        /// <summary>
        /// Uses the same filter as GetFile but collects every match. A file that matches two
        /// patterns is added twice; for example "a.txt" under both "*.txt" and "a*". An error
        /// partway through returns the names gathered so far.
        /// </summary>
        public static List<string> GetFiles(string path, string[] searchPattern, string filePrefix)
        {
            List<string> files = new List<string>();

			if (path.Length == 0 || searchPattern == null || filePrefix.Length == 0)
	        {
		        return files;
	        }

			try
            {
                DirectoryInfo directory = new DirectoryInfo(path);

                foreach (string currSearchPattern in searchPattern)
                {
                    FileInfo[] tmpFiles = directory.GetFiles(currSearchPattern);
                    foreach (FileInfo file in tmpFiles)
                    {
						if (file.Name.StartsWith(filePrefix))
						{
							files.Add(file.Name);
						}
                    }                    
                }

                
            }
            catch
            {
            }

			return files;
        }

        /// <summary>
        /// Reads each line from the supplied text file and parses each line as a list of itemCount elements separated by the supplied separator.
        /// </summary>
        /// <param name="path">Pathname to the text file.</param>
        /// <param name="separator">Field separator.</param>
        /// <param name="itemCount">Number of fields that must be on each line for the line to be accepted.</param>
        /// <param name="trim">Trim white-space at the beginning and end of each field.</param>
        /// <returns>An array of rows where each row has itemCount columns.</returns>
        public static List<string[]> ParseTextFile(string path, char separator, int itemCount, bool trim)
        {
            // A line is skipped when it is blank, when it starts with '#' after trimming, or when
            // its field count differs from itemCount. With separator ',', itemCount 3 and trim on,
            // "a, b ,c" becomes ["a","b","c"], while "a,b" is dropped. A read error is logged and
            // the rows gathered so far are returned.
            List<string[]> lines = new List<string[]>();

            if (!File.Exists(path))
            {
                return lines;
            }

            try
            {
                using (StreamReader sr = File.OpenText(path))
                {
                    while (sr.Peek() >= 0)
                    {
                        String inputLine = sr.ReadLine();

                        if (inputLine == null || inputLine.Length == 0)
                        {
                            continue;
                        }

                        // Trimming the whole line first lets indented '#' lines count as comments.
                        inputLine = inputLine.Trim();

                        if (inputLine.StartsWith("#"))
                        {
                            continue;
                        }

                        string[] items = inputLine.Split(separator);

                        if (items != null)
                        {
                            if (items.Length != itemCount)
                            {
                                continue;
                            }
                            if (trim)
                            {
                                for (int n = 0; n < items.Length; n++)
                                {
                                    items[n] = items[n].Trim();
                                }
                            }
                            lines.Add(items);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("FileTools.ParseTextFile: '" + ex.Message + "'");
            }

            return lines;
        }


        
        /// <summary>
        /// Fills Content when asByteArr is true, otherwise ContentString. On failure only Error is
        /// set and both content fields stay null.
        /// </summary>
        public static ReadResult Read(string fileName, bool asByteArr = true)
        {
            var result = new ReadResult();

            if (!File.Exists(fileName))
            {
                result.Error = new FileNotFoundException(fileName).Message;
                return result;
            }
            try
            {
                if (asByteArr)
                {
                    result.Content = File.ReadAllBytes(fileName);
                }
                else
                {
                    result.ContentString = File.ReadAllText(fileName);
                }
            }
            catch (Exception ex )
            {
                result.Error = ex.Message;
                
            }

            return result;
        }


        /// <summary>
        /// File.CreateText creates or overwrites the file and writes UTF-8 text; any failure
        /// returns false with the exception message.
        /// </summary>
        public static bool WriteFile(string fileName, string text, out string errorMsg)
        {
            errorMsg = null;
            try
            {
                using (StreamWriter outfile = File.CreateText(fileName))
                {
                    outfile.Write(text);
                    outfile.Close();
                }
                
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Treats a zero-length file as unusable: it returns false with "Empty file".
        /// </summary>
        public static bool FileExists(string fileName, out string errorMsg)
        {
            errorMsg = null;
            FileInfo finfo = new FileInfo(fileName);
            if (!finfo.Exists)
            {
                errorMsg = "File does not exist";
                return false;
            }

            if (finfo.Length < 1)
            {
                errorMsg = "Empty file";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates or overwrites fileName with the bytes; a null array fails before any file is
        /// touched.
        /// </summary>
        public static bool WriteFile(string fileName, byte[] val, out string errorMsg)
        {
            if (val == null)
            {
                errorMsg = "Value is null.";
                return false;
            }
            errorMsg = null;
            try
            {
                using (FileStream outfile = File.Create(fileName))
                {
                    outfile.Write(val, 0, val.Length);
                    outfile.Close();
                }

            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes a stream object to the specified file.
        /// </summary>
        /// <param name="fileName">The file to create.</param>
        /// <param name="stream">The stream object to write to the file.</param>
        /// <param name="errorMsg">The error message, if any.</param>
        /// <returns>'true' if successful, 'false' otherwise.</returns>
        public static bool WriteFile(string fileName, Stream stream, out string errorMsg)
        {
            if (stream == null)
            {
                errorMsg = "Source stream is null.";
                return false;
            }

            errorMsg = null;
            try
            {
                // Rewinding before the copy writes the whole stream whatever its current position,
                // and rewinding after leaves it ready to be read again. A stream that cannot seek
                // throws here, and the method returns false.
                stream.Seek(0, SeekOrigin.Begin);
                using (FileStream outfile = File.Create(fileName))
                {
                    stream.CopyTo(outfile);
                    
                }
                stream.Seek(0, SeekOrigin.Begin);

            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the file is absent or was deleted, and false only when deletion
        /// throws.
        /// </summary>
        public static bool RemoveFile(string file)
        {
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Returns the chosen full path, or null when the dialog is not confirmed. CheckFileExists
        /// is off so a new file name can be entered, and RestoreDirectory restores the current
        /// directory after the dialog closes.
        /// </summary>
        public static string ShowSaveFileDialog(Control parent, string title, string fileName, string filter)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.Title = title;
            saveFileDialog.FileName = fileName;
            saveFileDialog.Filter = filter;
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.CheckFileExists = false;

            DialogResult res = saveFileDialog.ShowDialog(parent as IWin32Window);
            if (res == DialogResult.OK)
            {
                return saveFileDialog.FileName;
            }
            return null;
        }

        /// <summary>
        /// Shows a standard open file dialog and returns the selected file.
        /// </summary>
        /// <param name="parent">The owner of the dialog window.</param>
        /// <param name="title">The dialog title.</param>
        /// <param name="filter">The dialog file filter.</param>
        /// <param name="initialDirectory">The initial directory for the dialog window.</param>
        /// <param name="maxSize">Max. allowable file size (defaults to -1 to disable check).</param>
        /// <returns>The selected file or null if dialog was cancelled.</returns>
        public static string ShowOpenFileDialog(Control parent, string title, string filter,   string initialDirectory = null, int maxSize = -1)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Multiselect = false;
            openFileDialog.ShowHelp = false;

            openFileDialog.Title = title;
            openFileDialog.Filter = filter;

            if (!String.IsNullOrEmpty(initialDirectory))
            {
                openFileDialog.InitialDirectory = initialDirectory;
            }

            DialogResult res = openFileDialog.ShowDialog(parent as IWin32Window);

            if (res == DialogResult.OK)
            {
                string selectedFile = openFileDialog.FileName;

                // The size is measured by reading the whole file into memory. A file larger than
                // maxSize shows an error box and yields null.
                if (maxSize != -1 && File.ReadAllBytes(selectedFile).Length > maxSize)
                {
                    selectedFile = null;
                    TopMostMessageBox.Show(
                        tr("File size exceeds the allowable limit."),
                        tr("Error"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }

                return selectedFile;
            }
            return null;
        }

        /// <summary>
        /// Replaces each invalid file name character with an underscore, so "a:b?.txt" becomes
        /// "a_b_.txt".
        /// </summary>
        public static string ReplaceInvalidFileNameChars(string fileName)
        {
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), "_"));
        }
    }

    /// <summary>
    /// Result of Read: on success exactly one of Content and ContentString is set, depending on
    /// asByteArr, and Error is null.
    /// </summary>
    public class ReadResult
    {
        public byte[] Content;
        public string ContentString;
        public string Error;
    }
}
