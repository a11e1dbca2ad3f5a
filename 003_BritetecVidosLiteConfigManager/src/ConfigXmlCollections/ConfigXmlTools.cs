/*
 * Static helpers for configuration XML. Lookups match a page, group or node against another tree:
 * pages by name, ID and attributes, groups and nodes by absolute CID. An audit lists page, group
 * and macro files that no scanned file references. It first registers every XML file under the
 * device config pages and groups folders as unused, then scans XML files in several folders for
 * ref= and flags each referenced file. Name builders combine a temp folder under the app-data
 * config path, a hex hash of a folder path and a SHA-1 of path plus signature.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Britetec.VidosLite.ConfigManager.Utility;

using System.IO;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
	public class ConfigXmlTools
	{
		/// <summary>
		/// Returns the first page whose name, ID and full attribute set equal those of page.
		/// Failing that, it returns the last page that matches only by name and ID, and null when
		/// none matches.
		/// </summary>
		public static ConfigXmlPage FindPage(ConfigXmlPage page, ConfigXml configXml)
		{
			ConfigXmlPage result = null;
			foreach (ConfigXmlPage configXmlPage in configXml.ConfigXmlPages)
			{
				if (page.Name != configXmlPage.Name || page.ID != configXmlPage.ID)
				{
					continue;
				}
				result = configXmlPage;
				// A different attribute count rules out an exact match without checking values,
				// but the page still counts as a fallback.
				if (page.Attributes.Count != configXmlPage.Attributes.Count)
				{
					continue;
				}
				bool attributesMatch = true;
				foreach (KeyValuePair<string, string> attribute in page.Attributes)
				{
					string value;
					if (!configXmlPage.Attributes.TryGetValue(attribute.Key, out value) || value != attribute.Value)
					{
						attributesMatch = false;
						break;
					}
				}
				if (attributesMatch)
				{
					return configXmlPage;
				}
			}
			return result;
		}

		public static ConfigXmlGroup FindGroup(ConfigXmlGroup group, ConfigXmlPage page)
		{
			// Only the page's direct groups are searched; two null AbsoluteCIDs also count as
			// equal.
			foreach (ConfigXmlGroup configXmlGroup in page.ConfigXmlGroups)
			{
				if (group.AbsoluteCID == configXmlGroup.AbsoluteCID)
				{
					return configXmlGroup;
				}
			}
			return null;
		}

		public static ConfigXmlNode FindNode(ConfigXmlNode element, ConfigXmlNode parent)
		{
			// Searches only the direct children of parent, not deeper descendants.
			foreach (ConfigXmlNode configXmlChildNode in parent.ConfigXmlChildNodes)
			{
				if (element.AbsoluteCID == configXmlChildNode.AbsoluteCID)
				{
					return configXmlChildNode;
				}
			}
			return null;
		}

		public static string ListUnusedConfigFiles()
		{
			StringBuilder stringBuilder = new StringBuilder();
			Dictionary<string, bool> pages = new Dictionary<string, bool>();
			Dictionary<string, bool> groups = new Dictionary<string, bool>();
			Dictionary<string, bool> macros = new Dictionary<string, bool>();
			DirectoryInfo directoryInfo = null;
			string path = "";
			path = Config.GetDeviceConfigPath() + "\\pages";
			// Cutting at path.Length - 5 keeps the final pages segment, so <device
			// config>\pages\sub\a.xml becomes the key pages/sub/a.xml, the form that ref= values
			// are compared against.
			GetFiles(path, pages, path.Length - 5);
			directoryInfo = new DirectoryInfo(path);
			DirectoryInfo[] directories = directoryInfo.GetDirectories();
			// Only one level of subfolders is registered; deeper folders are not scanned.
			foreach (DirectoryInfo subDirectory in directories)
			{
				GetFiles(subDirectory.FullName, pages, path.Length - 5);
			}

			path = Config.GetDeviceConfigPath() + "\\groups";
			GetFiles(path, groups, path.Length - 6);
			directoryInfo = new DirectoryInfo(path);
			DirectoryInfo[] directories2 = directoryInfo.GetDirectories();
			foreach (DirectoryInfo subDirectory in directories2)
			{
				// The macros folder is left out here, because its files are registered below under
				// bare file names.
				if (!subDirectory.FullName.EndsWith("macros"))
				{
					GetFiles(subDirectory.FullName, groups, path.Length - 6);
				}
			}
			path = Config.GetDeviceConfigPath() + "\\groups\\macros";
			// path.Length + 1 also skips the separator, so macro keys are just file names such as
			// a.xml.
			GetFiles(path, macros, path.Length + 1);
			// References are collected from the device config root, pages and their subfolders,
			// the storage config path, and groups with all their subfolders, macros included.
			MarkUsedFiles(Config.GetDeviceConfigPath(), pages, groups, macros);
			path = Config.GetDeviceConfigPath() + "\\pages";
			MarkUsedFiles(path, pages, groups, macros);
			directoryInfo = new DirectoryInfo(path);
			DirectoryInfo[] directories3 = directoryInfo.GetDirectories();
			foreach (DirectoryInfo subDirectory in directories3)
			{
				MarkUsedFiles(subDirectory.FullName, pages, groups, macros);
			}
			MarkUsedFiles(Config.GetStorageConfigPath(), pages, groups, macros);
			path = Config.GetDeviceConfigPath() + "\\groups";
			MarkUsedFiles(path, pages, groups, macros);
			directoryInfo = new DirectoryInfo(path);
			DirectoryInfo[] directories4 = directoryInfo.GetDirectories();
			foreach (DirectoryInfo subDirectory in directories4)
			{
				MarkUsedFiles(subDirectory.FullName, pages, groups, macros);
			}
			// The report gives a count and then the unused keys for pages, groups and macros in
			// turn, with a blank line between sections.
			stringBuilder.AppendLine(pages.Count + " pages found.");
			stringBuilder.AppendLine("Unused pages:");
			foreach (KeyValuePair<string, bool> page in pages)
			{
				if (!page.Value)
				{
					stringBuilder.AppendLine(page.Key);
				}
			}
			stringBuilder.AppendLine("");
			stringBuilder.AppendLine(groups.Count + " groups found.");
			stringBuilder.AppendLine("Unused groups:");
			foreach (KeyValuePair<string, bool> group in groups)
			{
				if (!group.Value)
				{
					stringBuilder.AppendLine(group.Key);
				}
			}
			stringBuilder.AppendLine("");
			stringBuilder.AppendLine(macros.Count + " macros found.");
			stringBuilder.AppendLine("Unused macros:");
			foreach (KeyValuePair<string, bool> macro in macros)
			{
				if (!macro.Value)
				{
					stringBuilder.AppendLine(macro.Key);
				}
			}
			pages.Clear();
			groups.Clear();
			macros.Clear();
			return stringBuilder.ToString();
		}

		public static string GetTempPath()
		{
			return Config.GetConfPathAppData() + "\\tmp_cm";
		}

		/// <summary>
		/// Sums each character code times its position; the % int.MaxValue applies to each product
		/// only, not to the running sum. The first character never counts, e.g. "ab" gives 1 * 98 =
		/// 98.
		/// </summary>
		public static int PseudoHash(string input)
		{
			int hash = 0;
			for (int i = 0; i < input.Length; i++)
			{
				hash += i * input[i] % int.MaxValue;
			}
			return hash;
		}

		/// <summary>
		/// Only the folder part of the source path is hashed, so all config files in one folder map
		/// to the same temp path, written as 8 uppercase hex digits, e.g. 98 gives 00000062. The
		/// path must contain a slash or backslash, otherwise Substring gets -1 and throws.
		/// </summary>
		public static string ComposeTmpConfigXmlPath(string srcConfigXmlPath)
		{
			int lastSeparator = srcConfigXmlPath.LastIndexOfAny(new[] { '\\', '/' });
			return GetTempPath() + "\\" + $"{PseudoHash(srcConfigXmlPath.Substring(0, lastSeparator)):X8}";
		}

		public static string ComposeConfigXmlLibFileNameNoExtension(bool isLibrary, CollectionType collectionType, string tmpConfigXmlPath, string signature)
		{
			// Produces the prefix, an underscore, and Cryptography.ComputeSHA1 applied to the temp
			// path joined with the signature.
			return ComposeFileNamePrefix(isLibrary, collectionType) + "_" + Cryptography.ComputeSHA1(tmpConfigXmlPath + signature);
		}

		public static string ComposeFileNamePrefix(bool isLibrary, CollectionType collectionType)
		{
			string text = ConfigXmlCollection.LibNames[collectionType];
			// Library files get L_ in front of the collection's name from LibNames.
			return (isLibrary ? "L_" : "") + text;
		}

		/// <summary>
		/// Registers each .xml file directly in path as unused; keys already present keep their
		/// current flag. fileNameIndex sets where the key starts within the full path.
		/// </summary>
		private static void GetFiles(string path, Dictionary<string, bool> list, int fileNameIndex)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(path);
			FileInfo[] files = directoryInfo.GetFiles("*.xml");
			foreach (FileInfo fileInfo in files)
			{
				string key = fileInfo.FullName.Substring(fileNameIndex).Replace('\\', '/');
				if (!list.ContainsKey(key))
				{
					list.Add(key, value: false);
				}
			}
		}

		/// <summary>
		/// Scans each .xml file line by line and looks only at the first ref= on a line. Keys
		/// starting with pages or groups mark those lists; any other key marks a macro only if the
		/// line mentions macro. Any exception, such as a missing folder, silently ends the scan of
		/// the whole folder.
		/// </summary>
		private static void MarkUsedFiles(string path, Dictionary<string, bool> pages, Dictionary<string, bool> groups, Dictionary<string, bool> macros)
		{
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(path);
				FileInfo[] files = directoryInfo.GetFiles("*.xml");
				foreach (FileInfo fileInfo in files)
				{
					TextReader textReader = new StreamReader(fileInfo.FullName);
					string line = textReader.ReadLine();
					string refPath = "";
					while (line != null)
					{
						if (line.Length > 0)
						{
							int refIndex = line.IndexOf("ref=");
							if (refIndex >= 0)
							{
								// Skips ref= plus one character, the opening quote.
								refPath = line.Substring(refIndex + 5).Trim();
								int xmlIndex = refPath.LastIndexOf(".xml");
								// e.g. ref="pages/a.xml"/> yields pages/a.xml; without .xml, the
								// rest of the trimmed line is kept.
								if (xmlIndex > 0)
								{
									refPath = refPath.Substring(0, xmlIndex + 4);
								}
								if (refPath.StartsWith("pages"))
								{
									if (pages.ContainsKey(refPath))
									{
										pages[refPath] = true;
									}
								}
								else if (refPath.StartsWith("groups"))
								{
									if (groups.ContainsKey(refPath))
									{
										groups[refPath] = true;
									}
								}
								else if (line.Contains("macro") && macros.ContainsKey(refPath))
								{
									macros[refPath] = true;
								}
							}
						}
						line = textReader.ReadLine();
					}
					textReader.Close();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
