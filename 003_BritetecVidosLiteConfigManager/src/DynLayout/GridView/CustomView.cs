/*
 * Keeps the user's custom grid pages in one in-memory list, read from the XML file on the first
 * access of CustomViews. Every change is mirrored by rewriting the whole file through Save. The
 * public methods find a page by its position and its name together, change it and then save; when
 * that pair matches no page, they do nothing. A page's Index is its position in the list: it is
 * set from the file order on load and from the count on add, and it is renumbered after a removal.
 * Read and write errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Britetec.VidosLite.ConfigManager.Logging;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    /// <summary>
    /// The user's own pages of the grid view: each holds settings and groups picked from the
    /// device pages, with their column widths. They are kept in customviews.xml in the custom
    /// views folder of the user.
    /// </summary>
    public static class CustomView
    {
        /// <summary>
        /// Page group of the custom pages.
        /// </summary>
        public const string CustomName = "Custom";

        private const string FileName = "customviews.xml";

        /// <summary>
        /// One column picked onto a custom page. AbsoluteCID is its key, and AddItemToCustomView
        /// keeps it unique within a page. Width is 0 when none was stored.
        /// </summary>
        public class CustomElement
        {
            public string AbsoluteCID;
            public string Name;
            public string ParentLabel;
            public string ParentLabel2;
            public int Width;
            public bool m_group;
        }

        /// <summary>
        /// Index and Name together are the key Find matches on, so two pages may share a name as
        /// long as their positions differ.
        /// </summary>
        public class CustomPage
        {
            public string Name;
            public int Index;
            public List<CustomElement> Elements = new List<CustomElement>();

            /// <summary>
            /// A file name made of the page name, e.g. for an export: characters not allowed in
            /// file names become '_'; an empty name gives defaultName.
            /// </summary>
            public static string GetFileName(string name, string defaultName)
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    return defaultName;
                }
                var invalid = Path.GetInvalidFileNameChars();
                // The name is trimmed before the swap, so " a/b " becomes "a_b", because '/' is
                // invalid in file names.
                return new string(name.Trim().Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            }
        }

        private static List<CustomPage> s_views;

        /// <summary>
        /// Load runs only while the list is still null, so its result is kept for the life of the
        /// process, even an empty one after a read error.
        /// </summary>
        public static List<CustomPage> CustomViews => s_views ?? (s_views = Load());

        public static IEnumerable<string> CustomPagesNames => CustomViews.Select(p => p.Name);

        public static CustomPage AddCustomPage(string name)
        {
            // The new page's Index is the count before adding, which is its position in the list:
            // with two pages it gets 2. Names are not checked for duplicates.
            var page = new CustomPage { Name = name, Index = CustomViews.Count };
            CustomViews.Add(page);
            Save();
            return page;
        }

        public static void AddItemToCustomView(int index, string viewName, string absoluteCID, string name, int width, bool group, string parentLabel, string parentLabel2)
        {
            var page = Find(index, viewName);
            // An unknown page, or a column already on the page, leaves the list and the file as
            // they are.
            if (page == null || page.Elements.Any(e => e.AbsoluteCID == absoluteCID))
            {
                return;
            }
            page.Elements.Add(new CustomElement
            {
                AbsoluteCID = absoluteCID,
                Name = name,
                Width = width,
                m_group = group,
                ParentLabel = parentLabel,
                ParentLabel2 = parentLabel2,
            });
            Save();
        }

        public static void RemoveItemFromCustomView(int index, string viewName, string absoluteCID)
        {
            var page = Find(index, viewName);
            // The file is rewritten only when at least one element was removed.
            if (page != null && page.Elements.RemoveAll(e => e.AbsoluteCID == absoluteCID) > 0)
            {
                Save();
            }
        }

        public static void SetWidth(int index, string viewName, string absoluteCID, int width)
        {
            var element = Find(index, viewName)?.Elements.FirstOrDefault(e => e.AbsoluteCID == absoluteCID);
            // Saving only on a real change keeps repeated calls with the same width from rewriting
            // the file.
            if (element != null && element.Width != width)
            {
                element.Width = width;
                Save();
            }
        }

        /// <summary>
        /// The stored width of the column, 0 when none is stored.
        /// </summary>
        public static int GetCustomWidth(int index, string viewName, string absoluteCID)
        {
            return Find(index, viewName)?.Elements.FirstOrDefault(e => e.AbsoluteCID == absoluteCID)?.Width ?? 0;
        }

        /// <summary>
        /// Removes the page at that position; the pages after it move up.
        /// </summary>
        public static bool Remove(int index)
        {
            // An index outside the list returns false without touching the file.
            if (index < 0 || index >= CustomViews.Count)
            {
                return false;
            }
            CustomViews.RemoveAt(index);
            // Renumbering keeps Index equal to the position that Find relies on: removing 1 from
            // pages 0, 1, 2 turns the old 2 into 1.
            for (int i = 0; i < CustomViews.Count; i++)
            {
                CustomViews[i].Index = i;
            }
            Save();
            return true;
        }

        public static void SetName(int index, string oldName, string newName)
        {
            // The page is found by its current name, so a wrong oldName or index renames nothing.
            var page = Find(index, oldName);
            if (page != null)
            {
                page.Name = newName;
                Save();
            }
        }

        private static CustomPage Find(int index, string viewName)
        {
            // Both must match, so an index held from before a Remove finds nothing. It finds the
            // page that moved into that position only if that page has the same name.
            return CustomViews.FirstOrDefault(p => p.Index == index && p.Name == viewName);
        }

        private static string FilePath => Path.Combine(Config.GetCustomViewsPath(), FileName);

        private static List<CustomPage> Load()
        {
            var views = new List<CustomPage>();
            try
            {
                // When there is no file yet, the result is an empty list and no log entry.
                if (!File.Exists(FilePath))
                {
                    return views;
                }
                // The root element's name is not checked. Only its "page" children are read, and
                // Index comes from their order because no index is stored.
                foreach (XElement p in XDocument.Load(FilePath).Root.Elements("page"))
                {
                    // Missing attributes give an empty page name, null texts, width 0 and group
                    // false. A width or group that does not parse throws, and the loop ends in the
                    // catch below.
                    views.Add(new CustomPage
                    {
                        Name = (string)p.Attribute("name") ?? "",
                        Index = views.Count,
                        Elements = p.Elements("item").Select(i => new CustomElement
                        {
                            AbsoluteCID = (string)i.Attribute("cid"),
                            Name = (string)i.Attribute("name"),
                            ParentLabel = (string)i.Attribute("parent"),
                            ParentLabel2 = (string)i.Attribute("parent2"),
                            Width = (int?)i.Attribute("width") ?? 0,
                            m_group = (bool?)i.Attribute("group") ?? false,
                        }).ToList(),
                    });
                }
            }
            catch (Exception e)
            {
                // Pages read before the error stay in the returned list.
                CmLog.Log(LoggingType.Error, "CustomView: " + FilePath + ": " + e.Message);
            }
            return views;
        }

        private static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // The whole list is written each time, with null texts written as empty strings.
                // After a reload, such a value therefore comes back as an empty string, not null.
                new XDocument(new XElement("customviews", CustomViews.Select(p => new XElement("page",
                    new XAttribute("name", p.Name ?? ""),
                    p.Elements.Select(e => new XElement("item",
                        new XAttribute("cid", e.AbsoluteCID ?? ""),
                        new XAttribute("name", e.Name ?? ""),
                        new XAttribute("parent", e.ParentLabel ?? ""),
                        new XAttribute("parent2", e.ParentLabel2 ?? ""),
                        new XAttribute("width", e.Width),
                        new XAttribute("group", e.m_group))))))).Save(FilePath);
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingType.Error, "CustomView: " + FilePath + ": " + e.Message);
            }
        }
    }
}
