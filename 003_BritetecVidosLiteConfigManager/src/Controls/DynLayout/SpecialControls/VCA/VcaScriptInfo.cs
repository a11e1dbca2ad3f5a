using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ixdalin.StoreManagerUI;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    /// <summary>
    /// This class parses the VCA script to allow storing changes for audit logging.
    /// </summary>
    public class VcaScriptInfo
    {
        #region Internal classes

        /// <summary>
        /// Groups: 1 task type, 2 version, 3 task ID, 4 quoted name. The match must start at the
        /// beginning of the line.
        /// </summary>
        private static Regex taskRegex = new Regex("^//@Task T:(\\d+) V:(\\d+) I:(\\d+) \"(.+)\"");
        /// <summary>
        /// Captures the argument of HasClass(...). The greedy capture may keep inner spaces, which
        /// is why the value is trimmed when logged.
        /// </summary>
        private static Regex classRegex = new Regex("HasClass\\(\\s*(.+)\\s*\\)");

        /// <summary>
        /// Items: Tasks, Elements etc.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class Items<T> : Dictionary<int, T> where T : ItemEntry
        {
            /// <summary>
            /// Check for modifications in the item list and produce the necessary log events.
            /// </summary>
            /// <param name="old">The item list of the original configuration.</param>
            /// <param name="page">Current object properties page</param>
            public void CheckChanges(Items<T> old, LogicDynTabPage page)
            {
                foreach (var entry in Values)
                {
                    T e;
                    // When the ID is absent from the old list, TryGetValue leaves e null, and each
                    // entry's CheckChanges treats a null old value as a newly added item.
                    old.TryGetValue(entry.ID, out e);
                    entry.CheckChanges(e, page);
                }
                // This second pass reports items that exist only in the old configuration as
                // removals. The removal event uses the Name path and empty old and new values.
                foreach (var entry in old.Values)
                {
                    if (!ContainsKey(entry.ID))
                    {
                        var e = new AuditTrailEventArgs.Event(entry.CID + "/Name",
                                            page.ConfigXmlPage.PageGroup, page.Name, 
                                            entry.SID, "textbox", "Value", "", "");
                        page.OnAuditEvent(e);
                    }
                }
            }
        }

        /// <summary>
        /// Common interface for the Elements and Tasks in the VCA Configuration
        /// </summary>
        public interface ItemEntry
        {
            /// <summary>
            /// old is null when the item did not exist before.
            /// </summary>
            void CheckChanges(ItemEntry old, LogicDynTabPage page);

            int ID { get; }
            string CID { get; }
            string Value { get; set; }
            string SID { get; }
        }

        /// <summary>
        /// Parse a task line of the VCA configuration.
        /// </summary>
        public class Task : ItemEntry
        {
            public string Type; //!< Task type
            public bool Enabled = true;//!< Enabled
            public string ClassFilter = "";//!< Class filter
            public Dictionary<string, string> Param; //!< Task parameters
            private int typeNr; //!< Numeric task type

            //! mapping to convert script-internal task variable names to human-readable form for audit log
            static private Dictionary<int, Dictionary<string, string>> TaskParamMap = new Dictionary<int, Dictionary<string, string>>()
                {
                    {
                        1,
                        new Dictionary<string, string>()
                        {
                            {"1.a", "Area" },//"Area"
                            {"2.a", "ObjectConstraint" } //"Object constraint"
                        }
                    },
                    {
                        2,
                        new Dictionary<string, string>()
                        {
                            {"1.a", "Line"},//"Line"
                            {"3.o", "ObjectConstraint"},//"Object constraint"
                        }
                    }
                };

            //! mapping to convert script-internal task parameter values to human-readable form for audit log
            static private Dictionary<string, Dictionary<string, string>> TaskParamMap2 = new Dictionary<string, Dictionary<string, string>>()
            {
                {
                    "ObjectConstraint",
                    new Dictionary<string, string>()
                    {
                        {"h1", "CheckHeight"},
                        {"h2", "MinObjectHeight"},
                        {"h3", "MaxObjectHeight"},
                        {"w2", "MinObjectWidth"},
                        {"w3", "MaxObjectWidth"},
                        {"b2", "MinObjectArea"},
                        {"b3", "MaxObjectArea"},
                        {"c1", "CheckAspectRatio"},
                        {"c2", "MinAspectRatio"},
                        {"c3", "MaxAspectRatio"},
                        {"d1", "CheckSpeed"},
                        {"d2", "MinOSpeed"},
                        {"d3", "MaxSpeed"},
                        {"H1", "CheckHeight"},
                        {"H2", "MinObjectHeight"},
                        {"H3", "MaxObjectHeight"},
                        {"W1", "CheckWidth"},
                        {"W2", "MinObjectWidth"},
                        {"W3", "MaxObjectWidth"},
                        {"L1", "CheckLength"},
                        {"L2", "MinObjectLength"},
                        {"L3", "MaxObjectLength"}
                    }
                }
            };

            private Task()
            {
                Param = new Dictionary<string, string>();
            }

            /// <summary>
            /// Parse the task header line
            /// </summary>
            /// <param name="line">A line of the VCA configuration</param>
            public Task(string line)
            {
                // 0: complete match
                // 1: task type ID
                // 2: version ID
                // 3: numeric task ID
                // 4: manually assigned task name
                var m = taskRegex.Match(line);
                // If the header does not match, ID stays 0 and Type and Name become "?".
                if (m.Success && m.Groups.Count == 5)
                {
                    int id;
                    // A failed parse leaves the ID at 0.
                    int.TryParse(m.Groups[3].Value, out id);
                    ID = id;
                    int t;
                    if (int.TryParse(m.Groups[1].Value, out t))
                    {
                        typeNr = t;
                        // The cast keeps only the low 8 bits, so 257 looks up type 1. An unknown
                        // type leaves Type null.
                        VcaScript.VCATaskMapping.TryGetValue((byte)t, out Type);
                    }
                    Name = m.Groups[4].Value;
                }
                else
                    Type = Name = "?";
            }

            /// <summary>
            /// Add a line of the task body.
            /// </summary>
            /// <param name="line">line to add</param>
            public void addLine(string line)
            {
                // Detect the class filter
                var m = classRegex.Match(line);
                if (m.Groups.Count == 2)
                {
                    ClassFilter = m.Groups[1].Value;
                }

                // Param is still null for the first body line after a header, because the public
                // constructor never sets it. That first line alone decides Enabled and the
                // parameters. Every later line is appended to Value.
                if (Param == null && line.StartsWith("/*"))
                {
                    // disabled task written on a single line.
                    Enabled = false;
                }
                else if (Param == null)
                {
                    Enabled = Enabled && !line.StartsWith("/*");
                    Param = new Dictionary<string, string>();
                    if (line.StartsWith("//["))
                    {
                        // parse task parameters
                        var eq = line.Substring(3).Split(';');
                        foreach (var e in eq)
                        {
                            var kv = e.Split('=');
                            if (kv.Length == 2)
                            {
                                Param[kv[0]] = kv[1];
                            }
                        }
                    }
                }
                else
                {
                    // store task body
                    Value += line;
                }
            }

            /// <summary>
            /// Check the task for modifications and log them.
            /// </summary>
            /// <param name="old">The original version of the task to compare against.</param>
            /// <param name="page">object properties page</param>
            public void CheckChanges(ItemEntry old, LogicDynTabPage page)
            {
                var o = old as Task;
                if (o == null)
                    o = new Task();

                if (Name != o.Name)
                {
                    page.OnAuditEvent(new AuditTrailEventArgs.Event(CID + "/Name",
                        page.ConfigXmlPage.PageGroup, page.Name, SID, "textbox", "Name", "", Name));
                }
                if (Type != o.Type)
                {
                    page.OnAuditEvent(new AuditTrailEventArgs.Event(CID + "/Type",
                        page.ConfigXmlPage.PageGroup, page.Name, SID, "combobox", "Type", null, Type));
                }
                if (Enabled != o.Enabled)
                {
                    page.OnAuditEvent(new AuditTrailEventArgs.Event(CID + "/Enabled",
                        page.ConfigXmlPage.PageGroup, page.Name, SID, "checkbox", "Enabled", null, Enabled.ToString()));
                }
                // The logged value is trimmed, but the comparison uses the untrimmed text.
                if (ClassFilter != o.ClassFilter)
                {
                    page.OnAuditEvent(new AuditTrailEventArgs.Event(CID + "/ClassFilter",
                        page.ConfigXmlPage.PageGroup, page.Name, SID, "setbox", "Class filter", null, ClassFilter.Trim()));
                }

                Dictionary<string, string> map;
                // The parameter-name map is chosen by the numeric task type. When there is no entry, map is
                // null and every key is logged in its raw script form.
                TaskParamMap.TryGetValue(typeNr, out map);
                foreach (var kv in Param ?? new Dictionary<string, string>())
                {
                    string key = kv.Key;
                    // "7.a" is never logged.
                    if (kv.Key == "7.a")
                        // "Style", there is no GUI element for it.
                        continue;
                    if (map != null && map.ContainsKey(key))
                        key = map[key];

                    string v;
                    // A parameter is logged when its key is new or its value differs. Keys present
                    // only in the old task are never reported.
                    if (o.Param == null || !o.Param.TryGetValue(kv.Key, out v) || v != kv.Value)
                    {
                        // A mapped object-constraint value is logged once per sub-item. For
                        // example, "{h2:20,w3:40}" has its first and last characters stripped,
                        // then is split at ',' and ':'. This logs MinObjectHeight=20 and
                        // MaxObjectWidth=40. An item without ':' is logged with itself as both
                        // name and value.
                        if (map != null && TaskParamMap2.ContainsKey(key) && kv.Value.Length > 2)
                        {
                            var p2 = TaskParamMap2[key];
                            var kv2 = kv.Value.Substring(1, kv.Value.Length - 2).Split(',');
                            foreach (var item in kv2)
                            {
                                var kv3 = item.Split(':');
                                string val = kv3[0];
                                if (p2.ContainsKey(val))
                                {
                                    val = p2[val];
                                }
                                var ev = new AuditTrailEventArgs.Event(CID + "/Param/" + key,
                                    page.ConfigXmlPage.PageGroup, page.Name, SID + " Parameter", "textbox",
                                    val, null, kv3.Last());
                                page.OnAuditEvent(ev);
                            }
                        }
                        else
                        {
                            page.OnAuditEvent(new AuditTrailEventArgs.Event(CID + "/Param/" + key,
                                page.ConfigXmlPage.PageGroup, page.Name, SID + " Parameter", "textbox",
                                key, null, kv.Value));
                        }
                    }
                }
                // Only the fact that the body text changed is logged, with empty old and new
                // values.
                if (Value != o.Value)
                    page.OnAuditEvent(new AuditTrailEventArgs.Event(CID + "/Value",
                        page.ConfigXmlPage.PageGroup, page.Name, SID, "textbox", "Value", "", ""));
            }

            /// <summary>
            /// Unique cID for this task
            /// </summary>
            public string CID { get { return "/Analytics/Task/" + ID.ToString(); } }
            /// <summary>
            /// Unique sid for this task
            /// </summary>
            public string SID { get { return "Task-" + ID.ToString(); } }

            public int ID { get; set; }
            public string Name { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Parse a Field or Line element of the VCA configuration.
        /// </summary>
        public class Element : ItemEntry
        {
            string type;
            public int ID { get; set; }
            public string Value { get; set; }
            public string CID { get { return "/Analytics/" + type + "/" + ID.ToString(); } }
            public string SID { get { return type + "-" + ID.ToString(); } }

            /// <summary>
            /// Parse the element line
            /// </summary>
            /// <param name="line">line to parse</param>
            /// <param name="_type">Element type. Field or Line</param>
            public Element(string line, string _type)
            {
                type = _type;
                // The ID is the text between '#' and the next space, at most two characters. For
                // example, in "Field #12 ..." p0 is 6 and p2 is 9, which yields 12. Otherwise the
                // ID stays 0.
                var p0 = line.IndexOf('#');
                var p2 = line.IndexOf(' ', p0);
                if (p0 > 0 && p2 - p0 <= 3)
                {
                    int id;
                    int.TryParse(line.Substring(p0 + 1, p2 - p0 - 1), out id);
                    ID = id;
                }
                // The whole line is kept, so any change on the line, including in its coordinates,
                // counts as a modification.
                Value = line;
            }

            /// <summary>
            /// Check the element for modifications and log them.
            /// </summary>
            /// <param name="old">The original version of the element to compare against.</param>
            /// <param name="page">object properties page</param>
            public void CheckChanges(ItemEntry old, LogicDynTabPage page)
            {
                // A null old element means the element was added. Only the fact of a change is
                // logged, not its content.
                if (old == null || Value != old.Value)
                    page.OnAuditEvent(new AuditTrailEventArgs.Event(CID + "/Value",
                        page.ConfigXmlPage.PageGroup, page.Name, SID, "textbox", ID.ToString(), "", ""));
            }
        }

        /// <summary>
        /// Collection of fields in the VCA configuration.
        /// </summary>
        public Items<Element> Fields = new Items<Element>();
        
        /// <summary>
        /// Collection of lines in the VCA configuration.
        /// </summary>
        public Items<Element> Lines = new Items<Element>();

        /// <summary>
        /// Collection of tasks in the VCA configuration.
        /// </summary>
        public Items<Task> Tasks = new Items<Task>();

        #endregion

        /// <summary>
        /// Parse the VCA configuration.
        /// </summary>
        /// <param name="script">VCA configuration.</param>
        public VcaScriptInfo(string script)
        {
            // A null script leaves all three collections empty. Compared against it, every item
            // reports as added, or every old item as removed.
            if (script == null)
                return;

            var inTask = false;

            // Splitting only on '\n' leaves any '\r' at the end of each line. The prefix tests
            // still match because they look only at the start of the line.
            var eq = script.Split('\n');

            foreach (var line in eq)
            {
                if (line.StartsWith("Field "))
                {
                    var f = new Element(line, "Field");
                    // Dictionary.Add throws on a duplicate ID, so two elements or tasks of one
                    // kind that share an ID abort parsing.
                    Fields.Add(f.ID, f);
                }
                else if (line.StartsWith("Line "))
                {
                    var f = new Element(line, "Line");
                    Lines.Add(f.ID, f);
                }
                else if (line.StartsWith("//@Task "))
                {
                    var f = new Task(line);
                    Tasks.Add(f.ID, f);
                    // Lines up to the next "//@}" belong to this task's body.
                    inTask = true;
                }
                else if (line.StartsWith("//@}"))
                    inTask = false;
                else if (inTask)
                    Tasks.Last().Value.addLine(line);

            }
        }

        /// <summary>
        /// Parse the VCA configuration from the server configuration object.
        /// </summary>
        /// <param name="config">server configuration</param>
        public VcaScriptInfo(VcaConfiguration config) : this(config.GetScriptTag()?.Text) { }

        /// <summary>
        /// Check the tasks and elements for modifications and log them.
        /// </summary>
        /// <param name="old">The original version of the VCA configuration to compare against.</param>
        /// <param name="page">object properties page</param>
        public void CheckChanges(VcaScriptInfo old, LogicDynTabPage page)
        {
            // Events are raised in this order: fields, then lines, then tasks.
            Fields.CheckChanges(old.Fields, page);
            Lines.CheckChanges(old.Lines, page);
            Tasks.CheckChanges(old.Tasks, page);
        }
    }
}
