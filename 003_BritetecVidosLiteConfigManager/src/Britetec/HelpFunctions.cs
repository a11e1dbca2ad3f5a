/*
 * Static helpers for a WinForms UI and its host machine. Two routines shorten a file path or a
 * caption so that it fits a pixel width, measured with the given Font and Graphics. One tests
 * whether an XML type name belongs to the VRM family. One clears the "Disable Performance
 * Counters" registry value on systems that are not Windows NT 6 or later. The text helpers only
 * measure with the Graphics they are passed and never draw. The registry helper needs write access
 * to HKEY_LOCAL_MACHINE, and it swallows every failure, so callers get no signal of success.
 */
using System;
using System.Drawing;

using System.Collections.Generic;
using Microsoft.Win32;

using Britetec.VidosLite.ConfigManager.Resources.Iscsi;

namespace Britetec
{
	/// <summary>
	/// Zusammenfassung für HelpFunctions.
	/// </summary>
	public class HelpFunctions
	{
        private static List<string> s_vrmTypeStrings = new List<string>();

        /// <summary>
        /// Shortens an over-wide path to "first\...\tail". It tries tails that grow one directory
        /// at a time backwards from the file name and keeps the longest one that still fits. For
        /// "C:\a\b\c.txt" the candidates are "C:\...\c.txt", then "C:\...\b\c.txt", then
        /// "C:\...\a\b\c.txt". A path that already fits, or that has no backslash, is returned as
        /// is.
        /// </summary>
        public static string StripPath( string path, int width, Font font, Graphics g )
		{
			string truncatedPath = path;
			
			//----------
			
            if ( width < g.MeasureString( path, font ).Width )
			{
				// cut the directory:
				
                char [] seperator = { '\\' };
				string [] pathElements = path.Split( seperator );
				
                if ( pathElements != null && pathElements.Length >= 2 )
				{
					string firstPathElement = pathElements[ 0 ];
					string lastPathElement	= pathElements[ pathElements.Length - 1 ];
					
					//-------------

					// cut directories beginning with 0:
					
                    for ( int i = pathElements.Length - 1; i > 0; i-- )
                    {
                        // Rebuilt from scratch on each pass by joining elements i through the last
                        // with backslashes.
                        lastPathElement = "";
						
						// loop for the last n entries
						
                        for ( int h = i; h < pathElements.Length; h++ )
						{
							lastPathElement += (lastPathElement.Length > 0 ? "\\" : "" ) + pathElements[ h ];
						}

						string newPath	= firstPathElement + "\\...\\" + lastPathElement;
						int newWidth	= (int)g.MeasureString( newPath, font ).Width;
					
                        // A candidate must be strictly narrower than width. The first candidate
                        // that does not fit ends the search and returns the previous one that fit,
                        // or the full path if even the shortest tail was too wide.
                        if ( width > g.MeasureString( newPath, font ).Width )
						{
							truncatedPath = newPath;
						}
                        else
                        {
							// stop as it is smaller 
							return truncatedPath;
						}
					}
				}
			}
			
			return path;
		}

        /// <summary>
        /// Drops characters from the end and appends "..." until the text fits within width. For
        /// example, if "Camera 12" is too wide, it tries "Camera 12...", then "Camera 1...", then
        /// "Camera ..." and so on. If nothing fits, the loop stops at pos 0 and returns "..."
        /// alone. Null text is returned as null and never measured.
        /// </summary>
        public static string StripString( string text, int width, Font font, Graphics g )
        {
			int pos		= text != null ? text.Length : 0;
			string caption	= text;
			
			if ( text != null )
			{
                if ( width < g.MeasureString( caption, font ).Width )
				{
					caption+="...";
				
					// pos counts the characters kept from the original text, so each pass drops
					// one more.
					while( pos>0 && width<g.MeasureString( caption, font ).Width )
					{
						pos--;
						caption = text.Substring( 0, pos ) + "...";
					}
				}
			}
			
			return caption;
		}

        /// <summary>
        /// "Storage Manager" is accepted by name before TypeCollection is consulted.
        /// </summary>
        public static bool IsVRMFamily( string xmlName )
        {
            return (xmlName == "Storage Manager" ) || ( TypeCollection.get( xmlName ).TypeFamily == TypeFamily.DIP );
        }

        public static void EnablePerformanceCounters()
        {
            // Starts as true, so a non-NT platform or a null OSVersion also gets the registry
            // change.
            bool needsFix = true;

            OperatingSystem versionInfo = System.Environment.OSVersion;
            if (versionInfo != null && versionInfo.Platform == PlatformID.Win32NT &&
                versionInfo.Version.Major >= 6)
            {
                // registry fix only for XP and XPE
                needsFix = false;
            }

            if (needsFix == true)
            {
                RegistryKey key = null;

                // Each control set is written in its own try block, so a failure in one (a missing
                // key or no write access) does not stop the others. Here a missing key makes
                // OpenSubKey return null, and the SetValue call that follows throws; the empty
                // catch absorbs the exception.
                try
                {
                    key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\Services\PerfOS\Performance", true);
                    key.SetValue("Disable Performance Counters", 0);
                    key.Close();

                    key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\Services\PerfProc\Performance", true);
                    key.SetValue("Disable Performance Counters", 0);
                    key.Close();
                }
                catch (Exception)
                {
                }

                //---------

                try
                {
                    // Unlike the block above, this control set is checked for null before anything
                    // is written.
                    key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet003\Services\PerfOS\Performance", true);
                    if (key != null)
                    {
                        key.SetValue("Disable Performance Counters", 0);
                        key.Close();

                        key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet003\Services\PerfProc\Performance", true);
                        if (key != null)
                        {
                            key.SetValue("Disable Performance Counters", 0);
                            key.Close();
                        }
                    }
                }
                catch (Exception)
                {
                }

                //---------

                try
                {
                    key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\PerfOS\Performance", true);
                    if (key != null) //if we do not set it, it is already enabled
                    {
                        key.SetValue("Disable Performance Counters", 0);
                        key.Close();

                        if (key != null)
                        {
                            key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\PerfProc\Performance", true);
                            key.SetValue("Disable Performance Counters", 0);
                            key.Close();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        //--------
	}
}
