/*
 * A tab strip used as an index selector: each tab position maps to a value-map item holding a
 * display string and a value, and the selected tab sets both the index and ValueString. Attributes
 * configure the control, chiefly "valuemap", which rebuilds every tab page. A trailing tab whose
 * item Value is "+" appends a new tab when selected. Index changes go to indexValueChanged
 * listeners and the OnIndexChanged script. With "requiresave", Deselecting records pending changes
 * and Selecting saves or reloads them before the switch. DynIndexTab adds the Windows Forms
 * variant, whose Factory builds child controls from the config nodes and binds them to this index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Generic base for both tab-control kinds; T is the concrete tab control, built by the
    /// constructor's delegate and reached through DControl, and all index state lives here.
    /// </summary>
    public class DynIndexTabBase<T> : DynControl<T>, IDynControlFactory, IDynIndex, IDynIndexControl, IDynControl, IAttributes
        where T : class, IIndexTab, IControl, new()
    {
        /// <summary>
        /// Whether the "+" add tab is kept; the "canAddTab" attribute changes it and AddAddTab then
        /// adds or removes that tab at once.
        /// </summary>
        private bool m_addPossible = true;

        /// <summary>
        /// Cached per closed generic type; GetClassInfo fills it on first use and wires both the
        /// Forms and the web creator.
        /// </summary>
        private static ClassInfo m_classInfo;
        private string m_newTabName;
        private string m_newValueMapKey;
        private bool m_suppressEmpty;
        /// <summary>
        /// When true, the index is the tab position even if the item's value is numeric.
        /// </summary>
        private bool m_tabIndexAsIndex;
        /// <summary>
        /// Set by onDselecting and read and reset by onSelecting, so it only carries state from one
        /// tab switch to the next.
        /// </summary>
        protected bool m_saveChanges;
        protected bool m_hasChanges;
        private bool m_requiresave;
        private bool m_confirmDelete;
        /// <summary>
        /// True while Factory builds children, so tab events fired during construction do not count
        /// as unsaved changes.
        /// </summary>
        protected bool m_init;
        private const string displayString = "displayString";

        private static string tr(string text)
        {
            return Translator.Translate("IndexTab", text);
        }

        public override ClassInfo ClassInfo => GetClassInfo();

        public override string ValueString
        {
            get
            {
                // Returns "" when there is no control, no map, or the selected position is not
                // mapped, such as -1 with nothing selected.
                return DControl != null
                    && m_valueMapItemByTabIndex != null
                    && m_valueMapItemByTabIndex.TryGetValue(DControl.GetSelectedTabPageIndex(), out var vmi)
                    ? vmi.Value
                    : "";
            }

            set
            {
                // Returning early on an equal value means no page change and no event.
                if (value == ValueString)
                    return;

                foreach (var entry in m_valueMapItemByTabIndex)
                {
                    if (entry.Value.Value == value)
                    {
                        // Short-circuit: without tabIndexAsIndex, a numeric value is parsed
                        // straight into m_idIndex; for example, value "7" on tab 2 gives index 7,
                        // but tabIndexAsIndex or a non-numeric value gives 2.
                        if (m_tabIndexAsIndex || int.TryParse(entry.Value.Value, out m_idIndex) == false)
                        {
                            m_idIndex = entry.Key;
                        }
                        DControl.SetTabPage(entry.Key);
                        SendEventIndexValueChanged();
                        return;
                    }
                }

                // No tab carries the value, so the selection is cleared and the index reset before
                // the event fires.
                m_idIndex = -1;
                DControl.SetTabPage(-1);

                SendEventIndexValueChanged();
            }
        }

        /// <summary>
        /// nameof(displayString) is the string "displayString", so this reads the selected tab's
        /// display text through Get.
        /// </summary>
        public override string GuiValue => Get(nameof(displayString)).ToString();

        public override bool IsIndexControl => true;

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("dynindextab");
                m_classInfo.createControl = DynIndexTab.CreateDynControl;
                m_classInfo.createWebControl = WebDynIndexTab.CreateDynControl;
            }
            return m_classInfo;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            switch (key)
            {
                case "height":
                    // Heights of 1 or less are ignored and the control keeps its size.
                    var height = DynLayoutTools.ToInt(val);
                    if (height > 1 && Control != null)
                    {
                        Control.Height = height;
                    }
                    break;
                case "tabIndexAsIndex":
                    m_tabIndexAsIndex = (val == "true");
                    break;
                case "defaultIndex":
                    // An unparsable value becomes -1 rather than the 0 that TryParse leaves.
                    if (int.TryParse(val, out m_defaultIndex) == false)
                    {
                        m_defaultIndex = -1;
                    }
                    break;
                case "valuemap":
                    // The text is translated in the layout's translation context before it is
                    // parsed as a value map.
                    SetValueMap(DynLayoutTools.tr(Info.TranslationContext, val));
                    break;

                case "suppress":
                    m_suppressEmpty = (val == "empty");
                    break;
                case "edit":
                    // One attribute grants both appending and removing tabs.
                    DControl.TabsAppendable = DControl.TabsRemovable = val == "true";
                    break;
                case "tabnameseditable":
                    DControl.TabNamesEditable = val == "true";
                    if (DControl.TabNamesEditable)
                    {
                        DControl.tabTextChanged += TabPageTextChanged;
                    }
                    else
                    {
                        DControl.tabTextChanged -= TabPageTextChanged;
                    }
                    break;

                case "newTabName":
                    m_newTabName = val;
                    break;

                case "newValueMapKey":
                    m_newValueMapKey = val;
                    break;

                case "canAddTab":
                    m_addPossible = (val == "true");
                    // Applied at once: adds the add tab keyed at the next free position, or
                    // removes it if adding is now forbidden.
                    AddAddTab(m_valueMapItemByTabIndex.Count);
                    break;
                case "requiresave":
                    m_requiresave = (val == "true");
                    break;
                case "confirm":
                    // Any value containing "delete" turns on the delete confirmation dialog.
                    m_confirmDelete = val.Contains("delete");
                    break;

            }

        }

        /// <summary>
        /// Values starting with '$' are expressions, written "$(x)" or "$x"; both give x. The
        /// placeholder lookup over the resource view's device targets is tried first, and a null
        /// result becomes "". Otherwise the expression evaluator is used. Other values come back
        /// unchanged.
        /// </summary>
        protected string ResolveDynamicAttribute(string val)
        {
            if (val[0] == '$')
            {
                /// cut off '$'
                string calc = null;
                if (val[1] == '(' && val[val.Length - 1] == ')')
                {
                    // Strips "$(" and ")": for "$(ab)", of length 5, Substring(2, 2) gives "ab".
                    calc = val.Substring(2, val.Length - 3);
                }
                else
                {
                    calc = val.Substring(1);
                }
                var findex = Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();
                string resolved = null;
                if (DynLayoutTools.GetPlaceholderValue(findex, Info.IDynParentControl.IResourceView, calc, ref resolved))
                {
                    /// found value of placeholder
                    if (resolved == null)
                    {
                        resolved = string.Empty;
                    }
                    return resolved.ToString();
                }
                else
                {
                    //only now we call the bloated fast expression provider
                    var fep2 = new FastExpressionProvider(findex, Info.IDynParentControl.IResourceView, ParentControl);
                    var fexp2 = new FastExpression(fep2);
                    var result2 = fexp2.EvaluateSecure(calc);
                    return result2;
                }
            }
            return val;
        }


        /// <summary>
        /// Only "tabpage" has an effect. It just selects the page and does not itself set m_idIndex
        /// or raise the index event; SelectTabByIndex does both.
        /// </summary>
        public override void Set(string key, object val)
        {
            if (key.Length == 0)
            {
                return;
            }
            if (val == null)
            {
                return;
            }

            if (key == "tabpage")
                DControl.SetTabPage(Utility.GuardedConvert.ToInt32(val));
        }


        /// <summary>
        /// Enabling maps to the control's Editable flag instead of disabling the whole control.
        /// </summary>
        protected override void SetControlEnabled(bool enabled)
        {
            DControl.Editable = enabled;
        }

        /// <summary>
        /// An unmapped position leaves m_idIndex as it was. The add tab maps to -1. For items
        /// {0:"5", 1:"+"}, tab 0 gives 5, and tab 1 fails to parse and gives -1.
        /// </summary>
        private void SetIdIndex(int tabPageIndex)
        {
            if (m_valueMapItemByTabIndex.TryGetValue(tabPageIndex, out var entry) == false)
                return;

            if (m_tabIndexAsIndex || int.TryParse(entry.Value, out m_idIndex) == false)
            {
                m_idIndex = (entry.Value == "+") ? -1 : tabPageIndex;
            }
        }

        /// <summary>
        /// With a current index, the state drops back to Loaded; without one, nothing changes.
        /// </summary>
        public override void Reset()
        {
            if (m_idIndex >= 0)
                SetState(ControlState.Loaded);
        }

        /// <summary>
        /// Once either attribute is set, the entry at index is replaced, and the missing part
        /// becomes ""; otherwise the entry keeps the add tab's "+" item.
        /// </summary>
        protected void SetNewTabName(int index)
        {
            /// tabname and valuemapkey are given
            if (m_newTabName != null || m_newValueMapKey != null)
            {
                m_valueMapItemByTabIndex[index] = new ValueMapItem(
                    (m_newTabName != null ? m_newTabName : String.Empty),
                    (m_newValueMapKey != null ? m_newValueMapKey : String.Empty));
            }
        }

        protected void TabAdded(int index)
        {
            // Neccessary to invalidate
            m_oldValueMap = null;

            /// tabname and valuemap key are given
            SetNewTabName(index);
            // The index must already be a key here, because it is the add tab the user just
            // selected.
            DControl.EditTabName(index, this.m_newValueMapKey, this.m_valueMapItemByTabIndex[index].DisplayString);

            ExecuteScript(Methods.OnAction, new object[] { ConfigXmlLibBase.ActionType.TabAdd, null });

            // When neither newTabName nor newValueMapKey is set, the entry still has value "+", so
            // no second add tab is appended and SetIdIndex gives -1.
            AddAddTab(this.m_valueMapItemByTabIndex.Count);
            SetIdIndex(index);
            SendEventIndexValueChanged(ValueChangedAction.Added);

            IsValueChanged = true;
        }

        /// <summary>
        /// Handler for the control's Selected event.
        /// </summary>
        private void SelectedIndexChanged(int index)
        {
            if (m_valueMapItemByTabIndex.TryGetValue(index, out var tab))
            {
                if (tab.Value == "+")
                {
                    // Selecting the add tab while the parent is loading or saving values is
                    // ignored, so programmatic selection during those tasks creates no tab.
                    if (Info.IDynParentControl.ContainsTaskType(TaskType.LoadValues) ||
                        Info.IDynParentControl.ContainsTaskType(TaskType.SaveValues))
                    {
                        return;
                    }
                    TabAdded(index);
                }
                else
                {
                    SetIdIndex(index);
                    SendEventIndexValueChanged();
                }
            }
        }

        /// <summary>
        /// Changed state is the only state that counts as changed.
        /// </summary>
        public override bool IsValueChanged
        {
            get
            {
                return State == ControlState.Changed;
            }
            set
            {
                // From Idle the state passes through Loaded before the base setter marks it
                // changed.
                if (value == true && State == ControlState.Idle)
                {
                    SetState(ControlState.Loaded);
                }
                base.IsValueChanged = value;
            }
        }

        /// <summary>
        /// The loop does not break, so when several items share the integer value the last one is
        /// updated. Only the stored display string changes; this code does not touch the tab's
        /// text.
        /// </summary>
        public void SetValueMapItemValue(int value, string displayString)
        {
            var tabPageIndex = -1;
            foreach (var kvp in m_valueMapItemByTabIndex)
            {
                if (kvp.Value.ValueAsInt == value)
                    tabPageIndex = kvp.Key;
            }
            if (tabPageIndex != -1)
            {
                m_valueMapItemByTabIndex[tabPageIndex].DisplayString = displayString;

                m_oldValueMap = null;
            }
        }

        /// <summary>
        /// Handler for tabTextChanged, subscribed only when "tabnameseditable" is "true"; the item
        /// keeps its value and gets the new display text.
        /// </summary>
        public void TabPageTextChanged(int index, string oldString, string newString)
        {
            // Neccessary to invalidate
            m_oldValueMap = null;

            if (m_valueMapItemByTabIndex.TryGetValue(index, out var entry))
            {
                m_valueMapItemByTabIndex[index] = new ValueMapItem(
                    newString,
                    m_valueMapItemByTabIndex[index].Value);

                ExecuteScript(Methods.OnAction, new object[] { ConfigXmlLibBase.ActionType.TabRenamed, newString });
                SendEventIndexValueChanged(ValueChangedAction.TextChanged);
                IsValueChanged = true;
            }
        }

        /// <summary>
        /// If no item matches, -1 is passed on, and DeleteTabPage finds no entry for it, so nothing
        /// is removed.
        /// </summary>
        public void DeleteTabPageByItemValue(int value)
        {
            /// Only the first tab page is deleted
            var tabPageIndex = -1;
            foreach (var kvp in m_valueMapItemByTabIndex)
            {
                if (kvp.Value.ValueAsInt == value)
                {
                    tabPageIndex = kvp.Key;
                    break;
                }
            }
            DeleteTabPage(tabPageIndex, new System.ComponentModel.CancelEventArgs());
        }

        /// <summary>
        /// Handler for the control's delete button: confirm, run the TabDelete script, then ask
        /// listeners. A cancel, or the absence of any listener, leaves everything in place.
        /// </summary>
        public void DeleteTabPage(int index, System.ComponentModel.CancelEventArgs args)
        {
            if (m_confirmDelete)
            {
                System.Windows.Forms.DialogResult dr = TopMostMessageBox.Show(
                    tr("Do you really want to delete the selected item?"),
                    tr("Question"),
                    System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Question);

                if (dr != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }
            }

            // Neccessary to invalidate
            m_oldValueMap = null;

            if (m_valueMapItemByTabIndex.TryGetValue(index, out var vmi))
            {
                ExecuteScript(Methods.OnAction, new object[] { ConfigXmlLibBase.ActionType.TabDelete, vmi.Value });

                if (SendEventIndexValueChanged(ValueChangedAction.Removed, args))
                {
                    // The remaining items are re-keyed 0..n-1 in order: deleting key 1 from {0:A,
                    // 1:B, 2:C} gives {0:A, 1:C}, matching the control's positions after removal.
                    var others = m_valueMapItemByTabIndex
                        .Where(kvp => kvp.Key != index)
                        .Select(kvp => kvp.Value)
                        .ToList();
                    m_valueMapItemByTabIndex.Clear();
                    foreach (var vmi2 in others)
                    {
                        m_valueMapItemByTabIndex.Add(m_valueMapItemByTabIndex.Count, vmi2);
                    }
                    // The control reports which position to select next, and the index follows it.
                    var newIndex = DControl.RemoveTabPages(new List<int> { index });
                    SetIdIndex(newIndex);
                    // With a confirmation dialog, the deletion is not flagged as an unsaved change
                    // here.
                    if (m_confirmDelete == false)
                        IsValueChanged = true;
                }
            }
        }

        public int IdIndex
        {
            get
            {
                // DefaultValue is used once, on the first read without an index, and then cleared.
                // A non-numeric default leaves 0, because a failed TryParse writes 0.
                if (m_idIndex < 0 && DefaultValue != null)
                {
                    int.TryParse(DefaultValue, out m_idIndex);
                    DefaultValue = null;
                }
                return m_idIndex;
            }
        }

        /// <summary>
        /// Raised by SetValueMap after a rebuild with the old and new maps; the constructor
        /// subscribes OnValueMapChange.
        /// </summary>
        public event Action<ValueMap, ValueMap> ValueMapChanged;

        protected IReadOnlyCollection<ConfigXmlNode> ConfigXmlNodes
        {
            get { return Info.ConfigXmlNode.ConfigXmlChildNodes.AsReadOnly(); }
        }

        /// <summary>
        /// The path is ignored; creation depends only on the control allowing appends and the add
        /// tab being permitted.
        /// </summary>
        public bool CanCreate(string xPath)
        {
            return DControl.TabsAppendable && m_addPossible;
        }

        public bool CanRemove(string id)
        {
            return DControl.TabsRemovable;
        }

        /// <summary>
        /// Base versions create nothing; DynIndexTab overrides Factory.
        /// </summary>
        public virtual List<IDynControl> FactoryFromXML(params string[] xmlNodes)
        {
            return new List<IDynControl>();
        }

        public virtual int Factory(params string[] factoryParam)
        {
            return 0;
        }

        public bool HasDynamicContent()
        {
            return true;
        }

        /// <summary>
        /// A table layout panel carrying any factory attribute builds its own content, so Create
        /// does not descend into it.
        /// </summary>
        protected bool IsFactory(ConfigXmlNode xmlNode)
        {
            if (xmlNode.Attributes.TryGetValue("control", out string controlType) &&
                controlType == "tablelayoutpanel" &&
                TableConst.FactoryAttributes.Any(x => xmlNode.Attributes.Contains(x)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Expands a node that has "from" and "to" into one clone per i in from..to inclusive,
        /// replacing the node's ID with i in attribute values. It returns false with an empty list
        /// when either bound is missing or not an integer, and true with an empty list when from
        /// &gt; to.
        /// </summary>
        protected bool TryGetRange(ConfigXmlNode nextLevelNode, out List<ConfigXmlNode> nodes)
        {
            nodes = new List<ConfigXmlNode>();
            if (nextLevelNode.Attributes.TryGetValue("from", out string fromString) &&
                nextLevelNode.Attributes.TryGetValue("to", out string toString))
            {
                // Bounds may be "$" expressions.
                fromString = ResolveDynamicAttribute(fromString);
                toString = ResolveDynamicAttribute(toString);

                var dynamic = nextLevelNode.ID;
                var rowOffset = 0;
                if (nextLevelNode.Attributes.TryGetValue("rowOffset", out string rowOffsetString))
                {
                    if (int.TryParse(rowOffsetString, out int rowOffsetTemp))
                    {
                        rowOffset = rowOffsetTemp;
                    }
                };
                var colOffset = 0;
                if (nextLevelNode.Attributes.TryGetValue("colOffset", out string colOffsetString))
                {
                    if (int.TryParse(colOffsetString, out int colOffsetTemp))
                    {
                        colOffset = colOffsetTemp;
                    }
                };

                if (int.TryParse(fromString, out var from) && int.TryParse(toString, out var to))
                {
                    for (int i = from; i <= to; i++)
                    {
                        ConfigXmlNode cloneNode = null;
                        Func<string, string, string> translateAttrFunc = (aName, aValue) =>
                        {
                            // With an offset, a tlplocation column or row equal to the ID becomes
                            // i plus the offset: ID "n", columns 1..3 and colOffset 2 give columns
                            // 3, 4, 5. Without offsets, plain text replacement handles tlplocation
                            // too.
                            if (aName == "tlplocation" && (rowOffset != 0 || colOffset != 0))
                            {
                                var currentTLPLocation = new DynLayoutTools.TLP(aValue);
                                if (currentTLPLocation.ColumnString == dynamic)
                                {
                                    currentTLPLocation.Column = i + colOffset;
                                    currentTLPLocation.ColumnString = string.Format("{0}", currentTLPLocation.Column);
                                }
                                if (currentTLPLocation.RowString == dynamic)
                                {
                                    currentTLPLocation.Row = i + rowOffset;
                                    currentTLPLocation.RowString = string.Format("{0}", currentTLPLocation.Row);
                                }
                                return currentTLPLocation.ToAttr();
                            }
                            return aValue.Replace(dynamic, i.ToString());
                        };
                        // Only group and element nodes are cloned; other node types add nothing.
                        if (nextLevelNode is ConfigXmlGroup)
                        {
                            cloneNode = new
                                ConfigXmlGroup(nextLevelNode as ConfigXmlGroup, true, translateAttrFunc);
                        }

                        if (nextLevelNode is ConfigXmlElement)
                        {
                            cloneNode = new
                                ConfigXmlElement(nextLevelNode as ConfigXmlElement, true, translateAttrFunc);
                        }
                        if (cloneNode != null)
                        {
                            nodes.Add(cloneNode);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set from the "defaultIndex" attribute; -1 means none.
        /// </summary>
        protected int m_defaultIndex = -1;

        /// <summary>
        /// Key is the tab position. SetValueMap and DeleteTabPage rebuild the keys as 0..n-1, which
        /// is why Count serves as the next key.
        /// </summary>
        protected Dictionary<int, ValueMapItem> m_valueMapItemByTabIndex = new Dictionary<int, ValueMapItem>();
        /// <summary>
        /// -1 means no index is selected.
        /// </summary>
        protected int m_idIndex = -1;

        /// <summary>
        /// Last index reported with a Changed event, used to suppress repeats.
        /// </summary>
        private int m_lastIdIndex = -1;

        protected DynIndexTabBase(Func<T> controlCreator)
        {
            // The control must exist before the event wiring below, which reaches it through
            // DControl.
            m_control = controlCreator();

            DControl.tabDeleteButtonPressed += DeleteTabPage;
            DControl.Selected += SelectedIndexChanged;
            ValueMapChanged += OnValueMapChange;

            DControl.Deselecting += onDselecting;

            DControl.Selecting += onSelecting;
        }


        protected DynIndexTabBase() : this(() => new T())
        {

        }

        /// <summary>
        /// Handler for Selecting. Pending saves run through the parent with a callback that then
        /// selects the target tab, and the switch itself is cancelled. Unsaved changes not meant
        /// for saving are discarded by clearing every change flag and reloading.
        /// </summary>
        private void onSelecting(
            int index,
            CancelEventArgs args)
        {
            /// use this functionality only when a "requiresave" flag is set
            if (!m_requiresave)
                return;
            var parent = Info.IDynParentControl;
            if (parent == null)
                return;
            var tabIndex = index;
            Action<LogicDynTabPage> newTabSelectedAction = null;
            if (tabIndex != -1)
            {
                newTabSelectedAction = (LogicDynTabPage p) =>
                {
                    DControl.SetTabPage(tabIndex);

                    SelectedIndexChanged(tabIndex);
                    newTabSelectedAction = null;
                };
            }
            if (m_saveChanges)
            {
                m_saveChanges = false;
                parent.SaveValues(newTabSelectedAction);
                // With target -1 there is no callback, so the switch goes ahead while the save
                // runs.
                if (newTabSelectedAction != null)
                {
                    args.Cancel = true;
                    return;
                }
            }
            else if (m_hasChanges)
            {
                /// clear all changed 
                parent.DynControls.Controls.ForEach(c => c.IsValueChanged = false);
                parent.LoadValues();
            }
        }

        /// <summary>
        /// Handler for Deselecting: records, before the switch, whether the parent has changed
        /// values and the result of its CheckChangedValues(true), which onSelecting treats as a
        /// request to save.
        /// </summary>
        private void onDselecting(int index)
        {
            if (IsCmSlave && !m_requiresave)
                return;

            var parent = Info.IDynParentControl;
            m_hasChanges = !m_init && parent != null && parent.ValuesChanged();
            m_saveChanges = !m_init && parent != null && parent.CheckChangedValues(true);

        }


        protected virtual void OnValueMapChange(ValueMap oldMap, ValueMap newMap)
        {
        }

        /// <summary>
        /// "valuemap" returns new item objects, "displayString" the selected tab's text, and
        /// "displayString[n]" the text at position n; unmapped positions give "".
        /// </summary>
        public override object Get(string key)
        {

            switch (key)
            {
                case "valuemap":
                    return new ValueMap(m_valueMapItemByTabIndex.Values.Select(vmi => new ValueMapItem(vmi.DisplayString, vmi.Value)));
                case nameof(displayString):
                    {
                        if (m_valueMapItemByTabIndex.TryGetValue(DControl.GetSelectedTabPageIndex(), out var vmi))
                        {
                            return vmi.DisplayString;
                        }
                        return "";
                    }
                default:
                    {
                        if (key.StartsWith("displayString["))
                        {
                            var index = Ut.GetIndex(key);
                            if (m_valueMapItemByTabIndex.TryGetValue(index, out var vmi))
                            {
                                return vmi.DisplayString;
                            }
                            return "";
                        }
                    }
                    return base.Get(key);

            }
        }


        public ValueMap ValueMap
        {
            get
            {
                return new ValueMap(m_valueMapItemByTabIndex.Values);
            }
        }


        /// <param name="index">The index of the tab page</param>
        public void SelectTabByIndex(int index)
        {
            // Unlike Set("tabpage"), this also updates the index and raises the event.
            DControl.SetTabPage(index);
            SetIdIndex(index);
            SendEventIndexValueChanged();
        }

        /// <summary>
        /// Last applied value-map text. Reapplying the same text only re-sends the index event;
        /// edits set it to null to force a full rebuild.
        /// </summary>
        private string m_oldValueMap;

        private void SetValueMap(string valueMap)
        {
            // Values prefixed "cm:" are ignored here.
            if (valueMap.StartsWith("cm:"))
            {
                return;
            }

            if (m_oldValueMap != null && valueMap == m_oldValueMap)
            {
                SendEventIndexValueChanged();
                return;
            }

            // An empty map clears the items and the index and reports that, then falls through to
            // the rebuild below.
            if (String.IsNullOrEmpty(valueMap))
            {
                m_valueMapItemByTabIndex.Clear();
                m_idIndex = -1;
                SendEventIndexValueChanged();
            }
            var i = DControl.GetSelectedTabPageIndex();
            Control?.SuspendLayout();
            DControl.RemoveTabPages();
            var tabCount = 0;
            var selected = "";
            var oldMap = new ValueMap(m_valueMapItemByTabIndex.Values.ToList());
            if (m_valueMapItemByTabIndex.TryGetValue(i, out var vmi))
            {
                selected = vmi.Value;
            }

            m_valueMapItemByTabIndex.Clear();

            var newMap = new ValueMap(valueMap);
            if (m_suppressEmpty)
                newMap.RemoveItemsWithoutGuiText();

            foreach (var vmi2 in newMap)
            {
                // The previously selected value keeps its selection at its new position: "B", at 0
                // before, is at 1 in the map "A,B", so i becomes 1.
                if (vmi2.Value == selected)
                {
                    i = tabCount;
                }

                DControl.AddTabPage(newMap.IndexOf(vmi2), vmi2.Value, vmi2.DisplayString);
                m_valueMapItemByTabIndex.Add(tabCount++, vmi2);
            }
            // The add tab goes after the real tabs, at key tabCount.
            AddAddTab(tabCount);

            // A stale position is clamped to the last tab: i = 5 with 3 tabs gives 2, and with no
            // tabs it gives -1.
            if (i >= tabCount)
            {
                i = tabCount - 1;
            }
            // Without an index or a valid position, the first tab is chosen unless the add tab had
            // been selected, and the state becomes Loaded.
            if (m_idIndex < 0 || i < 0)
            {
                if (selected != "+")
                    i = 0;
                SetState(ControlState.Loaded);
            }
            DControl.SetTabPage(i);

            SetIdIndex(i);
            Control?.ResumeLayout();
            if (ValueMapChanged != null)
            {
                ValueMapChanged(oldMap, newMap);
            }

            // The event is re-sent only when the selected value differs from before; tabCount > 0
            // keeps the lookup inside the map.
            if (tabCount > 0 && selected != m_valueMapItemByTabIndex[i].Value)
            {
                SendEventIndexValueChanged();
            }
            m_oldValueMap = valueMap;
        }

        /// <summary>
        /// Has no effect unless the control allows appending. It keeps at most one add tab,
        /// recognised elsewhere by an item Value of "+", and removes the first such tab and its
        /// page when adding is not allowed.
        /// </summary>
        private void AddAddTab(int tabindex)
        {
            if (DControl.TabsAppendable)
            {
                if (m_addPossible)
                {
                    if (m_valueMapItemByTabIndex.Values.Where(vmi => vmi.Value == "+").Count() == 0)
                    {
                        var vmi = new ValueMapItem("+=+");
                        DControl.AddTabPage(-1, vmi.Value, vmi.DisplayString);
                        m_valueMapItemByTabIndex.Add(tabindex, vmi);
                    }
                }

                if (m_addPossible == false)
                {
                    if (m_valueMapItemByTabIndex.Values.Where(vmi => vmi.Value == "+").Count() != 0)
                    {
                        var deletKey = m_valueMapItemByTabIndex.Where(item => item.Value.Value == "+").First();
                        m_valueMapItemByTabIndex.Remove(deletKey.Key);
                        DControl.RemoveTabPages(new List<int>() { deletKey.Key });
                    }
                }
            }
        }

        /// <summary>
        /// No values are read; status is cleared and the state passes through Loading to Loaded.
        /// </summary>
        public override void LoadValues()
        {
            ClearStatus(ControlStatus.Any);
            this.SetState(ControlState.Loading);
            this.SetState(ControlState.Loaded);
        }

        private void ShowErrorDialog(string msg)
        {

        }



        public event DynLayoutDefs.IndexValueChangedDelegate indexValueChanged;
        /// <summary>
        /// Returns false when nobody listens, or when a Changed event would repeat the last
        /// reported index. Added, Removed and TextChanged are always passed on. It returns true
        /// unless a listener set Cancel. Example: Changed at index 3 twice gives false the second
        /// time, with no script run.
        /// </summary>
        protected virtual bool SendEventIndexValueChanged(
            ValueChangedAction action = ValueChangedAction.Changed,
            CancelEventArgs args = null)
        {
            if (indexValueChanged == null)
                return false;

            if (m_lastIdIndex >= 0 && m_lastIdIndex == m_idIndex && action == ValueChangedAction.Changed)
                return false;

            m_lastIdIndex = m_idIndex;

            if (args == null)
            {
                args = new CancelEventArgs();
            }

            indexValueChanged(this, action, args);
            if (action == ValueChangedAction.Changed)
            {
                // Only plain index changes run the OnIndexChanged script, with the current value.
                ExecuteScript(Methods.OnIndexChanged, new object[] { ValueString });
            }


            return !args.Cancel;
        }
    }

    /// <summary>
    /// Windows Forms variant, created through ClassInfo.createControl with the layout's attributes.
    /// </summary>
    public class DynIndexTab : DynIndexTabBase<DynIndexTabControl>
    {
        protected DynIndexTab(Attributes a) : base(() => new DynIndexTabControl(a))
        {
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynIndexTab(a);
        }

        protected override void OnValueMapChange(ValueMap oldMap, ValueMap newMap)
        {
        }

        public void UpdateIcons()
        {
            DControl.UpdateIcons();
        }

        /// <summary>
        /// Builds the control for one node: top-level nodes become groups, others ordinary
        /// controls. Controls bound to an index get a "numDescSource" reference to its AbsoluteCID.
        /// Group children are created recursively with no index binding.
        /// </summary>
        private IDynControl Create(ConfigXmlNode xmlNode, IDynControlGroup parentGroup, IDynIndexControl indexControl = null, bool topLevel = false)
        {
            IDynControl control = null;
            bool strict = false;
            if (topLevel)
            {
                control = Info.IDynParentControl.CreateGroup(xmlNode, false);
            }
            else
            {
                control = Info.IDynParentControl.CreateControl(xmlNode, parentGroup, ref strict, false);
            }

            if (control == null)
                return control;

            if (indexControl != null)
            {
                control.IndexCtrl = indexControl;
                Info.IDynParentControl.AddReference(control, "numDescSource", indexControl.Info.AbsoluteCID);
            }

            if (IsFactory(xmlNode))
                return control;

            var group = control as FormsDynGroupBox;
            if (control is IDynControlGroup mygroup)
            {
                foreach (var child in xmlNode.ConfigXmlChildNodes)
                {
                    Create(child, mygroup);
                }

                if (group != null && parentGroup is FormsDynGroupBox)
                {
                    // A nested group box takes the column of its parent group box.
                    group.Column = (parentGroup as FormsDynGroupBox).Column;
                }
            }
            if (group != null)
            {
                // An empty group box is dropped from its parent; top-level boxes have no parent
                // and stay.
                if (!group.ChildControls.Any() && parentGroup != null)
                {
                    parentGroup.RemoveControl(control);
                }
            }
            return control;
        }

        /// <summary>
        /// Recurses through groups, resuming layout and showing each table layout panel.
        /// </summary>
        protected void FinishControlsCreation(IEnumerable<IDynControl> controls)
        {
            foreach (var control in controls)
            {
                if (control is DynTableLayoutPanel tlp)
                {
                    if (tlp.Control is DynTableLayoutPanelControl dynTableLayout)
                    {
                        dynTableLayout.ResumeLayout();
                        dynTableLayout.Visible = true;
                    }
                }

                if (control is IDynControlGroup group)
                {
                    FinishControlsCreation(group.ChildControls);
                }

            }
        }

        public override int Factory(params string[] factoryParam)
        {
            // m_init blocks change tracking in onDselecting while children are built.
            m_init = true;
            List<IDynControl> controls = new List<IDynControl>();
            foreach (var group in ConfigXmlNodes)
            {

                // Each top-level child node becomes a group bound to this control as its index.
                var control = Create(group, null, this, true /* topLevel */);
                controls.Add(control);
            }
            FinishControlsCreation(controls);

            // Runs the script once so the initial selection is applied to the new children.
            ExecuteScript(Methods.OnIndexChanged, new object[] { ValueString });
            m_init = false;
            return 1;
        }



        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            switch (key)
            {
                case "iconTextMode":
                    {
                        // The value must name an IconTextModeEn member; anything else leaves the
                        // mode unchanged.
                        if (Enum.TryParse(val, out DynIndexTabControl.IconTextModeEn mode))
                        {
                            DControl.IconTextMode = mode;
                        }
                    }

                    break;
            }
        }
    }
}
