/*
 * Hosts a tree control of type T inside the dynamic layout system and translates string-keyed
 * layout attributes and runtime commands into calls on that control. The constructor creates the T
 * instance, stores it in the inherited m_control, and subscribes to its selection and value
 * events. Both events funnel into SendEventValueChanged, so listeners are notified the same way
 * whether a node was selected or a value changed. SetAttribute handles static configuration parsed
 * from the layout: size, images, drag and drop, columns and filter. Set and Get form the runtime
 * command channel, and a successful "AddNodes" moves the control into the Loaded state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevComponents.AdvTree;
using DevComponents.DotNetBar;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// T must be a reference type implementing IDynTree with a public parameterless constructor,
    /// because the constructor builds it with new T().
    /// </summary>
    public class DynTreeBase<T> : DynControl<object> where T : class, IDynTree, new()
    {
        #region data

        /// <summary>
        /// Being static inside a generic class, this cache exists once per closed type
        /// DynTreeBase&lt;T&gt;, not once for all trees.
        /// </summary>
        static ClassInfo m_classInfo = null;

        #endregion

        #region properties

        /// <summary>
        /// Casts the inherited m_control with 'as', so it yields null if m_control holds anything
        /// other than a T; here only the constructor assigns it.
        /// </summary>
        public T DControl
        {
            get
            {
                return m_control as T;
            }
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        #endregion

        #region factories

        /// <summary>
        /// Both factories ignore the attributes and always build FormsDynTree or WebDynTree,
        /// whatever T this generic type was closed with.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a) { return new FormsDynTree(); }
        public static IDynControl CreateWebDynControl(Attributes a) { return new WebDynTree(); }
        /// <summary>
        /// Built lazily on first call and reused afterwards; the class is registered under the name
        /// "dyntree", with the two factory delegates above.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("dyntree");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateWebDynControl);
            }

            return m_classInfo;
        }

        #endregion

        #region properties

        public override void SetAttribute(string key, string val)
        {
            // The base class sees every attribute first; the switch then handles only the
            // tree-specific keys and ignores all others.
            base.SetAttribute(key, val);
            switch (key)
            {
                case "width":
                    {
                        int iWidth = DynLayoutTools.ToInt(val);
                        // Values that convert to zero or less leave the current width unchanged;
                        // the height case below follows the same rule.
                        if (iWidth > 0)
                            DControl.Width = iWidth;
                    }
                    break;
                case "height":
                    {
                        int iHeight = DynLayoutTools.ToInt(val);
                        if (iHeight > 0)
                            DControl.Height = iHeight;
                    }
                    break;
                case "images":
                    // Splits on single spaces, so two spaces in a row produce an empty entry that
                    // is passed to SetImages.
                    DControl.SetImages(val.Split(" ".ToCharArray()));
                    break;
                case "DragDropEnabled":
                    DControl.DragDropEnabled = DynLayoutTools.ToBool(val);
                    break;
                case "DragDropNoChildNodes":
                    DControl.NoDropToChildNodes = DynLayoutTools.ToBool(val);
                    break;
                case "columns":
                    {
                        // Format is "header=width" pairs separated by '|', e.g. "Name=120|Type=80"
                        // gives [("Name",120),("Type",80)].
                        List<KeyValuePair<string, int>> columnHeaders = new List<KeyValuePair<string, int>>();

                        string[] columns = val.Split("|".ToCharArray());
                        if (columns == null || columns.Length == 0)
                            break;

                        foreach (string column in columns)
                        {
                            string[] key_val = column.Split("=".ToCharArray());
                            // Entries without exactly one '=' are skipped, e.g. "Name" or "a=b=c".
                            if (key_val == null || key_val.Length!=2)
                                continue;

                            int i = DynLayoutTools.ToInt(key_val[1]);
                            // A width that converts to 0 drops the column, so "Name=abc" adds no
                            // header if ToInt yields 0 for it.
                            if (i==0)
                                continue;

                            columnHeaders.Add(new KeyValuePair<string, int>(key_val[0], i));
                        }

                        DControl.AddColumnHeads(columnHeaders);
                    }
                    break;
                case "createfiltercontrol":
                    // Only a true value has an effect; false does not remove a filter control
                    // created earlier.
                    if (DynLayoutTools.ToBool(val))
                        DControl.CreateFilterControl();
                    break;
                case "ToolTipEnabled":
                    DControl.ToolTipEnabled = DynLayoutTools.ToBool(val);
                    break;
                case "MultiSelect":
                    DControl.MultiSelect = DynLayoutTools.ToBool(val);
                    break;

                default:
                    break;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Runtime commands keyed by name; val must have the type each case casts to, and unknown
        /// keys are ignored.
        /// </summary>
        public override void Set(string key, object val)
        {
            switch (key)
            {
                case "AddNodes":
                    DControl.AddNodes((List<CNode>)val, true);
                    // Only a bulk load marks the control as Loaded; adding or removing single
                    // nodes leaves the state unchanged.
                    SetState(ControlState.Loaded);
                    break;
                case "AddNode":
                    DControl.AddNode((CNode)val);
                    break;
                case "RemoveNode":
                    DControl.RemoveNode(val.ToString());
                    break;
                case "SelectedNodeID":
                    DControl.SelectedNodeID = val.ToString();
                    break;
                case "Sort":
                    {
                        int col = 0;
                        // Descending is the fallback, so "3|Foo" sorts column 3 descending.
                        eSortDirection dir = eSortDirection.Descending;
                        string[] sorting = val?.ToString().Split("|".ToCharArray());
                        // Expects exactly "column|direction", e.g. "2|Ascending" calls Sort(2,
                        // Ascending); a null val or any other number of parts does nothing.
                        if (sorting == null || sorting.Length != 2)
                            break;
                        col = GuardedConvert.ToInt32(sorting[0]);
                        switch(sorting[1])
                        {
                            case "None":
                                dir = eSortDirection.None;
                                break;
                            case "Ascending":
                                dir = eSortDirection.Ascending;
                                break;
                            case "Descending":
                                dir = eSortDirection.Descending;
                                break;
                        }
                        DControl.Sort(col, dir);
                    }
                    break;
                case "SetNodeText":
                    {
                        string[] param = val?.ToString().Split("|".ToCharArray());
                        // Needs exactly three '|' parts, two integers and the text, e.g.
                        // "0|1|Camera"; text that itself contains '|' makes the split longer, and
                        // the command is dropped.
                        if (param == null || param.Length != 3)
                            break;
                        DControl.SetNodeText(GuardedConvert.ToInt32(param[0]), GuardedConvert.ToInt32(param[1]), param[2]);
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region GetValue

        /// <summary>
        /// Unknown keys return an empty string rather than null.
        /// </summary>
        public override object Get(string key)
        {
            switch (key)
            {
                case "SelectedNodeID":
                    return DControl.SelectedNodeID;
                case "GetNodesID":
                    return DControl.GetNodesID();
                default:
                    return "";
            }
        }

        #endregion

        #region GuiValue

        /// <summary>
        /// Reads straight from the hosted control; assignments are accepted and discarded.
        /// </summary>
        public override string GuiValue
        {
            get
            {
                return DControl.GuiValue;
            }
            set
            {
            }
        }

        #endregion

        #region init

        public DynTreeBase()
        {
            // The control must exist before the event subscriptions below, since DControl
            // dereferences it.
            m_control = new T();
            DControl.nodeSelected += new DynLayoutDefs.NodeSelectedDelegate(DControl_nodeSelected);
            DControl.valueChanged += new DynLayoutDefs.ValueChangedDelegate(DControl_valueChanged);
        }

        #endregion

        /// <summary>
        /// The selected id is not passed on; subscribers learn of the change only through the
        /// generic value-changed event.
        /// </summary>
        private void DControl_nodeSelected(string id)
        {
            SendEventValueChanged();
        }

        private void DControl_valueChanged(IDynControl idc)
        {
            SendEventValueChanged();
        }
    }
}
