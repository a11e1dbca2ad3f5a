/*
 * Hosts dynamically created configuration controls in a grid whose rows and columns come from
 * value maps set as attributes. Setting "valuemap" or "columnmap" compares the old map with the
 * new one, and FactoryRows and FactoryColumns clone each configuration child node for every
 * changed entry, resolve it to a row or column index, then pass it to AddControl or
 * RemoveAndDisposeControl. Created controls are tracked by absolute CID in m_existingControls, so
 * a CID is never built twice, and in m_childControls for row visibility. Layout suspension is
 * counted, so nested updates only reach the native control at the outermost level.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    using Design.IxdalinStyle2018;
    using ConfigXmlCollections;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;
    using Forms;
    using System.Collections;
    using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
    using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
    /// <summary>
    /// Generic over the table backing T, which receives every grid call through DControl; the
    /// static fields below exist once per closed generic type, not once per instance.
    /// </summary>
    public class TableLayoutPanel<T> : DynControl<T>, IDynTableLayoutPanel, IDynControlFactory, IDynControlGroup
        where T : class, ITableControl, new()
    {
        /// <summary>
        /// Built lazily by GetClassInfo and then shared by every instance with the same T.
        /// </summary>
        private static ClassInfo m_classInfo = null;
        /// <summary>
        /// Used only to create document fragments when FactoryFromXML parses XML snippets.
        /// </summary>
        private static XmlDocument s_doc = new XmlDocument();
        private static Random s_rnd = new Random();
        /// <summary>
        /// Turns standalone XML snippets into configuration nodes for FactoryFromXML.
        /// </summary>
        private static ConfigXmlCollection s_collection = ConfigXmlCollection.Create();

        public override ClassInfo ClassInfo
        {
            get
            {
                return TableLayoutPanel<T>.GetClassInfo();
            }
        }

        /// <summary>
        /// Horizontal margin only, half a rem on each side and none above or below; a new Padding
        /// is returned on every read.
        /// </summary>
        public override System.Windows.Forms.Padding DefaultMargin
        {
            get
            {
                return new System.Windows.Forms.Padding(WinUtil.REM_0_5, 0, WinUtil.REM_0_5, 0);
            }
        }

        /// <summary>
        /// Lazily builds the descriptor registered under "tablelayoutpanel"; the desktop factory
        /// builds a DynTableLayoutPanel from the attributes, while the web factory ignores them.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (TableLayoutPanel<T>.m_classInfo == null)
            {
                TableLayoutPanel<T>.m_classInfo = new ClassInfo();
                TableLayoutPanel<T>.m_classInfo.SetName("tablelayoutpanel");
                TableLayoutPanel<T>.m_classInfo.createControl = (a) => { return new DynTableLayoutPanel(a); };
                TableLayoutPanel<T>.m_classInfo.createWebControl = (a) => { return new WebTableLayoutPanel(); };
            }
            return TableLayoutPanel<T>.m_classInfo;
        }
        /// <summary>
        /// Starts with 32 slots and doubles when full; removed children leave null holes that are
        /// not compacted or reused, so readers must skip nulls.
        /// </summary>
        private IDynControl[] m_childControls = new IDynControl[32];
        /// <summary>
        /// Controls added directly to this control,
        /// </summary>
        public IEnumerable<IDynControl> ChildControls
        {
            get
            {
                // Iterates over the array captured when enumeration starts, so a resize during
                // iteration does not affect this pass.
                var controls = m_childControls;
                foreach (var c in controls)
                {
                    if (c != null)
                    {
                        yield return c;
                    }
                }
            }
        }
        /// <summary>
        /// Nesting depth of SuspendLayout calls; only the change from 0 to 1 and back from 1 to 0
        /// reaches the native control.
        /// </summary>
        private int SuspendRequests = 0;

        /// <summary>
        /// Nodes parsed at runtime by FactoryFromXML; ConfigXmlNodes merges them with the static
        /// children so the row and column factories clone them too.
        /// </summary>
        private List<ConfigXmlNode> m_configXmlNodesRuntime = new List<ConfigXmlNode>();

        /// <summary>
        /// Row entries taken from the "valuemap" attribute; each entry yields one cloned set of
        /// child controls.
        /// </summary>
        private ValueMap m_rowMap = new ValueMap("");
        /// <summary>
        /// Column entries taken from the "columnmap" attribute.
        /// </summary>
        private ValueMap m_columnMap = new ValueMap("");
        private ValueMap m_rowNames = new ValueMap("");
        /// <summary>
        /// Absolute CIDs of the controls this panel created; a CID in this list is never created
        /// again, and RemoveControl(ConfigXmlNode) acts only on CIDs found here.
        /// </summary>
        private List<string> m_existingControls = new List<string>();

        /// <summary>
        /// Creates the backing table with its parameterless constructor; of the given attributes
        /// only "headtext" is applied here.
        /// </summary>
        public TableLayoutPanel(Attributes attributes = null)
            : base()
        {
            m_control = new T();
            if ((null != attributes) && attributes.TryGetValue("headtext", out string head))
            {
                SetAttribute("headtext", head);
            }
        }
        private int m_index = 0;
        /// <summary>
        /// Places a control in the grid and records it as a child; a control already owned by this
        /// panel is ignored. Row -1 is accepted only when a header exists, and with a header the
        /// stored Row is shifted by one, so row -1 is stored as 0 and row 0 as 1. For any other
        /// negative position the control is still claimed by this panel, but it is recorded as a
        /// child only if it has no native Control yet.
        /// </summary>
        public void AddControl(int col, int row, IDynControl iDynControl, int columnSpan = 1, int rowSpan = 1)
        {
            if (iDynControl.Info.TableLayoutPanel != this)
            {
                iDynControl.Info.TableLayoutPanel = this;
                if (col >= 0 && (row >= 0 || (row == -1 && Header)))
                {
                    DControl.AddControl(col, row, iDynControl, columnSpan, rowSpan);
                    iDynControl.Info.Row = Header ? row + 1 : row;
                    iDynControl.Info.Col = col;
                }
                else
                {
                    if (null != iDynControl.Control)
                    {
                        return;
                    }
                }

                var controls = m_childControls;
                // Doubles the array once every slot is used; for example, the 33rd child turns the
                // 32 slots into 64.
                if (m_index == m_childControls.Length)
                {
                    var old = controls;
                    controls = new IDynControl[old.Length*2];
                    Array.Copy(old, 0, controls, 0, old.Length);
                    m_childControls = controls;
                }
                 controls[m_index++] = iDynControl;
            }
        }

        /// <summary>
        /// Group boxes are never added. Otherwise DynTableLayoutHelper gets the first chance to
        /// place the control, and if it declines, the control is appended in column 0 at row
        /// RowCount, just after the current rows.
        /// </summary>
        public void AddControl(IDynControl control)
        {
            if (control is FormsDynGroupBox)
            {
                return;
            }

            if (null != control && control.Info.TableLayoutPanel != this)
            {
                if (!DynTableLayoutHelper.AttachControl(control))
                {
                    AddControl(0, RowCount, control);
                }
            }
        }
        /// <summary>
        /// Releases ownership, clears the control's slot in the child array and detaches its native
        /// control from this panel's native control when present.
        /// </summary>
        public void RemoveControl(IDynControl control)
        {
            if (control.Info.TableLayoutPanel == this)
            {
                control.Info.TableLayoutPanel = null;

                var idx = Array.IndexOf(m_childControls, control);
                if (idx != -1)
                {
                    m_childControls[idx] = null;
                }
                if (null != Control)
                {
                    if (Control.Controls.Contains(control.Control))
                    {
                        Control.Controls.Remove(control.Control);
                    }
                }
            }
        }
        /// <summary>
        /// Must be paired with ResumeLayout; nested calls are counted, not stacked on the native
        /// control.
        /// </summary>
        public void SuspendLayout()
        {
            ++SuspendRequests;
            if (SuspendRequests == 1)
            {
                Control?.SuspendLayout();
            }
        }
        public virtual void ResumeLayout()
        {
            --SuspendRequests;
            if (SuspendRequests == 0)
            {
                Control?.ResumeLayout();
            }
        }

        /// <summary>
        /// True when the backing table has a non-empty header value map; this shifts row numbering
        /// in AddControl and FactoryRows.
        /// </summary>
        public bool Header
        {
            get
            {
                return !string.IsNullOrEmpty(DControl.HeaderVM);
            }
        }

        public int RowCount
        {
            get
            {
                return DControl.RowCount;
            }
            set
            {
                DControl.RowCount = value;
            }
        }
        public int ColumnCount
        {
            get
            {
                return DControl.ColumnCount;
            }
            set
            {
                DControl.ColumnCount = value;
            }
        }

        public bool HeaderVisible
        {
            set
            {
                DControl.HeaderVisible = value;
            }
        }

        public bool CanCreate(string xPath)
        {
            return true;
        }

        public virtual bool CanRemove(string id)
        {
            return true;
        }

        /// <summary>
        /// Parses each XML snippet into a node under this panel's node and page, keeps it for later
        /// row and column factories, and creates its control. The result has one entry per snippet,
        /// in order, which is null where parsing threw or returned nothing, or where the control
        /// already existed. Controls without "tlplocation" are appended in column 0 at the next
        /// row, and values are loaded once at the end for every new control whose IsCmSlave is
        /// false.
        /// </summary>
        public List<IDynControl> FactoryFromXML(params string[] xmlNodes)
        {
            var newControls = new List<IDynControl>();
            var loadValuesOf = new List<string>();
            foreach (var node in xmlNodes)
            {
                ConfigXmlNode controlToken = null;
                try
                {
                    // A fragment lets the snippet be parsed without a surrounding document
                    // element; only its first child node is used.
                    var docRoot = s_doc.CreateDocumentFragment();
                    docRoot.InnerXml = node;
                    controlToken = s_collection.ParseStandaloneChild(docRoot.FirstChild, Info.ConfigXmlNode, Info.ConfigXmlNode.Page);
                    if (null != controlToken)
                    {
                        m_configXmlNodesRuntime.Add(controlToken);
                    }
                }
                catch
                {
                }

                if (null == controlToken)
                {
                    newControls.Add(null);
                    continue;
                }

                var newControl = AddControl(controlToken);
                newControls.Add(newControl);
                if (null != newControl && !controlToken.Attributes.ContainsKey("tlplocation"))
                {
                    AddControl(0, RowCount, newControl);
                }

                // Runs for every snippet that parsed, even when its control already existed.
                Info.IDynParentControl.ResolveControlReferences();

                if (null != newControl && !newControl.IsCmSlave)
                {
                    loadValuesOf.Add(controlToken.AbsoluteCID);
                }
            }
            Info.IDynParentControl.LoadValueByCID(loadValuesOf.ToArray());
            return newControls;
        }

        /// <summary>
        /// True if this panel's node or any descendant has a "tlplocation" attribute containing
        /// "*"; the depth-first search stops at the first match.
        /// </summary>
        public bool HasDynamicContent()
        {
            return IsDynamicNode(Info.ConfigXmlNode);
        }

        private bool IsDynamicNode(ConfigXmlNode node)
        {
            if (null == node)
            {
                return false;
            }

            if (node.Attributes.Where(a => a.Key == "tlplocation").Any(a => a.Value.Contains("*")))
            {
                return true;
            }
            foreach (var child in node.ConfigXmlChildNodes)
            {
                if (IsDynamicNode(child))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates the cloned children for each row map entry, then, when called without
        /// parameters, builds one row for each child group whose ID parses as an integer. Each such
        /// group is cloned, and each of its children gets "tlplocation" set to
        /// ../../ControlID,column,row, where the column is the child's "column" attribute or its
        /// index and the row is the group's position. For example, with ControlID t1 the third
        /// numeric group's second child, with no column attribute, gets "../../t1,1,2". Returns the
        /// row map size, not the number of controls created.
        /// </summary>
        public int Factory(params string[] factoryParam)
        {
            SuspendLayout();
            FactoryRows(m_rowMap, AddControl);
            if (0 == factoryParam.Count())
            {
                // factoy param is not a section cid, just CHILD and create empty section for each field
                int tmp = 0;
                var groupElements = Info.ConfigXmlNode
                            .ConfigXmlChildNodes.Where(e => e is ConfigXmlGroup && int.TryParse(e.ID, out tmp)).ToList();
                if (0 < groupElements.Count)
                {
                    // Gives the group count to the backing table as "controlrows" before any row
                    // is created.
                    DControl.SetAttribute("controlrows", groupElements.Count.ToString());
                    for (int i = 0; i < groupElements.Count; ++i)
                    {
                        ConfigXmlNode resolvedGroup = null;
                        resolvedGroup = ConfigXmlNode.Construct(
                                    groupElements[i] as ConfigXmlGroup,
                                    copyChild: true);
                        // Groups whose absolute CID already has a control are skipped, so repeated
                        // calls do not duplicate rows.
                        if (null != resolvedGroup && !m_existingControls.Contains(resolvedGroup.AbsoluteCID))
                        {
                            for (int ci = 0; ci < resolvedGroup.ConfigXmlChildNodes.Count; ++ci)
                            {
                                var child = resolvedGroup.ConfigXmlChildNodes[ci];
                                var colString = child.Attributes.Get("column"); // is just row, the static column definition is overriden by position given to AC
                                if (string.IsNullOrEmpty(colString))
                                {
                                    colString = ci.ToString();
                                }
                                child.SetAttribute("tlplocation", string.Format("../../{0},{1},{2}", Info.ControlID, colString, i));
                            }
                            bool controlWasCreated = false;
                            var rowControl = Info.IDynParentControl.CreateControl(resolvedGroup, this, ref controlWasCreated, createChildControls: true);
                            if (null != rowControl)
                            {
                                m_existingControls.Add(rowControl.Info.AbsoluteCID);
                            }
                        }
                    }
                    Info.IDynParentControl.ResolveControlReferences();
                }
            }

            ResumeLayout();

            return m_rowMap.Count;
        }

        /// <summary>
        /// Creates the control and its child controls through the parent control. Returns null when
        /// the CID is already known or creation fails; otherwise it records the new control's CID.
        /// Its signature fits the action parameter of FactoryRows and FactoryColumns.
        /// </summary>
        public IDynControl AddControl(ConfigXmlNode element)
        {
            if (m_existingControls.Contains(element.AbsoluteCID))
            {
                return null;
            }
            bool controlWasCreated = false;
            var rowControl = Info.IDynParentControl.CreateControl(element, this, ref controlWasCreated, createChildControls: true);
            if (null == rowControl)
            {
                return null;
            }
            m_existingControls.Add(rowControl.Info.AbsoluteCID);
            return rowControl;
        }

        /// <summary>
        /// Removal action for map changes: once a control is detached, it is deregistered from the
        /// parent and disposed. Returns that control, or null when nothing was removed.
        /// </summary>
        private IDynControl RemoveAndDisposeControl(ConfigXmlNode element)
        {
            var result = RemoveControl(element);
            if (null != result)
            {
                Info.IDynParentControl.DeregisterControl(result);
                result.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Acts only on CIDs this panel created. The control is looked up before its node is
        /// removed from the parent, then its CID is forgotten and its native control is detached
        /// from this panel.
        /// </summary>
        private IDynControl RemoveControl(ConfigXmlNode element)
        {
            if (!m_existingControls.Contains(element.AbsoluteCID))
            {
                return null;
            }
            var rowControl = Info.IDynParentControl.GetControlByCID(element.AbsoluteCID);
            Info.IDynParentControl.RemoveControl(element);
            m_existingControls.Remove(element.AbsoluteCID);
            if (null != rowControl.Control && null != Control)
            {
                if (Control.Controls.Contains(rowControl.Control))
                {
                    Control.Controls.Remove(rowControl.Control);
                }
            }
            return rowControl;
        }

        /// <summary>
        /// Converts a relative cid to an absolute one and removes every static or runtime node with
        /// that CID; unlike RemoveAndDisposeControl, this neither deregisters nor disposes.
        /// </summary>
        public void RemoveControl(string cid)
        {
            var absoluteCID = Info.ToAbsoluteCID(cid);
            foreach (var childElement in ConfigXmlNodes.Where(e => e.AbsoluteCID == absoluteCID))
            {
                RemoveControl(childElement);
            }
        }

        /// <summary>
        /// For every map entry, clones each element or group child and passes the clone, the entry
        /// and column index ColumnCount + i under the "tlpcol" key to DynControlFactory.Resolve,
        /// then hands the clone to action. Indexes start after the existing columns, so with 3
        /// columns the first entry gets index 3. Control references are resolved once at the end,
        /// and only if action returned a control at least once.
        /// </summary>
        protected void FactoryColumns(List<ValueMapItem> ids, Func<ConfigXmlNode, IDynControl> action)
        {
            var colCount = DControl.ColumnCount;
            bool controlWasCreated = false;
            for (int i = 0; i < ids.Count; i++)
            {
                var id = ids[i];

                foreach (var e in ConfigXmlNodes)
                {
                    ConfigXmlNode element = null;
                    if (e is ConfigXmlElement)
                    {
                        element = ConfigXmlNode.Construct(e as ConfigXmlElement, copyChild: true);
                    }
                    if (e is ConfigXmlGroup)
                    {
                        element = ConfigXmlNode.Construct(e as ConfigXmlGroup, copyChild: true);
                    }
                    // Nodes that are neither elements nor groups stay null and are skipped.
                    if (null != element)
                    {
                        DynControlFactory.Resolve(Info.AbsoluteCID, element, id, colCount + i, "tlpcol");
                        if (null != action(element))
                        {
                            controlWasCreated = true;
                        }
                    }
                }
            }
            if (controlWasCreated)
            {
                Info.IDynParentControl.ResolveControlReferences();
            }
        }

        /// <summary>
        /// Same as FactoryColumns, but for rows and the "tlprow" key. The first index is RowCount,
        /// less one when a header exists and RowCount is positive, so with a header and 4 rows the
        /// first entry gets row 3.
        /// </summary>
        protected void FactoryRows(List<ValueMapItem> ids, Func<ConfigXmlNode, IDynControl> action)
        {
            var rowCount = DControl.RowCount;
            if (Header)
            {
                if (0 < rowCount)
                {
                    --rowCount;
                }
            }
            bool controlWasCreated = false;
            for (int i = 0; i < ids.Count; i++)
            {
                var id = ids[i];
                foreach (var e in ConfigXmlNodes)
                {
                    ConfigXmlNode element = null;
                    if (e is ConfigXmlElement)
                    {
                        element = ConfigXmlNode.Construct(e as ConfigXmlElement, copyChild: true);
                    }
                    if (e is ConfigXmlGroup)
                    {
                        element = ConfigXmlNode.Construct(e as ConfigXmlGroup, copyChild: true);
                    }
                    if (null != element)
                    {
                        DynControlFactory.Resolve(Info.AbsoluteCID, element, id, rowCount + i, "tlprow");
                        if (null != action(element))
                        {
                            controlWasCreated = true;
                        }
                    }
                }
            }
            if (controlWasCreated)
            {
                Info.IDynParentControl.ResolveControlReferences();
            }
        }

        /// <summary>
        /// Static children merged with runtime-parsed nodes. Union drops nodes equal to one already
        /// listed and keeps first-seen order, and the result is a copied list, so changes made
        /// while iterating do not affect it.
        /// </summary>
        protected IReadOnlyCollection<ConfigXmlNode> ConfigXmlNodes
        {
            get
            {
                return Info.ConfigXmlNode.ConfigXmlChildNodes.Union(m_configXmlNodesRuntime).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// "valuemap" always reads as empty, and "count" is the row map size as a string, or "0"
        /// when there is no map.
        /// </summary>
        public override object Get(string key)
        {
            switch (key)
            {
                case "valuemap":
                    {
                        return string.Empty;
                    }
                case "count":
                    {
                        return string.Format("{0}", m_rowMap?.Count ?? 0);
                    }
                default:
                    {
                        return base.Get(key);
                    }
            }
        }

        /// <summary>
        /// Every attribute is stored on the base and passed, translated, to the backing table.
        /// Values starting with "cm:" or "$" stop there and never rebuild rows or columns. A
        /// "valuemap" or "columnmap" value replaces its map, sets "controlrows" or "controlcols" to
        /// the entry count through this same method, and then adds or removes controls for the
        /// entries that changed.
        /// </summary>
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            DControl.SetAttribute(key, Translator.Translate(Info.TranslationContext, val));
            if (val.StartsWith("cm:") || val.StartsWith("$"))
            {
                return;
            }
            switch (key)
            {
                case "valuemap":
                    {
                        var oldMap = m_rowMap;
                        m_rowMap = new ValueMap(val);
                        SetAttribute("controlrows", m_rowMap.Count().ToString());
                        OnRowMapChanged(oldMap, m_rowMap);
                        break;
                    }
                case "columnmap":
                    {
                        var oldMap = m_columnMap;
                        m_columnMap = new ValueMap(val);
                        SetAttribute("controlcols", m_columnMap.Count().ToString());
                        OnColumnMapChanged(oldMap, m_columnMap);
                        break;
                    }
            }
        }

        public override void LoadValues()
        {
            SendEventValueReceived();
        }

        public override void SaveValues()
        {
            SendEventValueSaved();
        }

        /// <summary>
        /// Entries match only when both DisplayString and Value are equal, and removed entries are
        /// processed before new ones. For example, going from entries a and b to entries a and c
        /// disposes the controls of b, creates those of c and leaves a untouched.
        /// </summary>
        protected void OnRowMapChanged(ValueMap oldMap, ValueMap newMap)
        {
            SuspendLayout();
            var rowsToRemove = oldMap.ToList();
            var rowsToCreate = newMap.ToList();

            rowsToRemove = oldMap.Where(toTest =>
                !newMap.Any(item => (item.DisplayString == toTest.DisplayString) && (item.Value == toTest.Value)))
                .ToList();

            rowsToCreate = newMap.Where(toTest =>
                !oldMap.Any(item => (item.DisplayString == toTest.DisplayString) && (item.Value == toTest.Value)))
                .ToList();

            FactoryRows(rowsToRemove, RemoveAndDisposeControl);
            FactoryRows(rowsToCreate, AddControl);
            ResumeLayout();
        }

        /// <summary>
        /// Same comparison as OnRowMapChanged, applied to columns through FactoryColumns.
        /// </summary>
        protected void OnColumnMapChanged(ValueMap oldMap, ValueMap newMap)
        {
            SuspendLayout();
            var rowsToRemove = oldMap.ToList();
            var rowsToCreate = newMap.ToList();

            rowsToRemove = oldMap.Where(toTest =>
                !newMap.Any(item => (item.DisplayString == toTest.DisplayString) && (item.Value == toTest.Value)))
                .ToList();

            rowsToCreate = newMap.Where(toTest =>
                !oldMap.Any(item => (item.DisplayString == toTest.DisplayString) && (item.Value == toTest.Value)))
                .ToList();

            FactoryColumns(rowsToRemove, RemoveAndDisposeControl);
            FactoryColumns(rowsToCreate, AddControl);
            ResumeLayout();
        }

        /// <summary>
        /// Ignores controls that this panel does not own. Shows or hides the control's whole row in
        /// the backing table and sets Visible on each child in that row; the native control is
        /// invalidated only if some child's visibility actually changed.
        /// </summary>
        public void SetRowVisible(bool visible, IDynControl iDynControl)
        {
            if (iDynControl.Info.TableLayoutPanel != this)
            {
                return;
            }

            DControl.SetRowVisible(visible, iDynControl.Info.Row);
            var needInvalidate = false;
            Control?.SuspendLayout();
            foreach (var control in ChildControls)
            {
                if (control.Info.Row == iDynControl.Info.Row)
                {
                    if (control.Visible != visible)
                    {
                        control.Visible = visible;
                        needInvalidate = true;
                    }
                }
            }
            Control?.ResumeLayout();
            if (needInvalidate)
            {
                Control?.Invalidate();
            }
        }

        /// <summary>
        /// Only the backing table's column changes; the children's Visible flags are left as they
        /// are.
        /// </summary>
        public void SetColumnVisible(bool visible, IDynControl iDynControl)
        {
            if (iDynControl.Info.TableLayoutPanel != this)
            {
                return;
            }
            DControl.SetColumnVisible(visible, iDynControl.Info.Col);
        }

        /// <summary>
        /// Null for controls owned by another panel or when there is no header; otherwise the
        /// backing table supplies the text.
        /// </summary>
        public string GetHeaderText(IDynControl control)
        {
            if (control.Info.TableLayoutPanel != this)
            {
                return null;
            }
            if (Header == false)
            {
                return null;
            }
            return DControl.GetHeaderText(control);
        }
    }
}
