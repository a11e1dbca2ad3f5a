/*
 * Exposes the double-tree control to the dynamic layout system under the class name
 * "dyndoubletree". The base class creates a control of type T and turns its selection and drop
 * events into the layout's value-changed notification. It applies layout attributes such as size,
 * splitter position, column heads and labels, and dispatches runtime commands from Set to the
 * control by key, with the target side taken from a key suffix. FormsDynDoubleTree binds it to the
 * Windows Forms tree control.
 */
#region imports

using System;
using System.Collections.Generic;

using DevComponents.AdvTree;

using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Utility;

#endregion imports

namespace Britetec.VidosLite.ConfigManager.DynLayout {
    public class FormsDynDoubleTree : DynDoubleTreeBase<DynDoubleTreeControl> {
        public FormsDynDoubleTree() : base() { }
    }
    public class DynDoubleTreeBase<T> : DynControl<T> where T : class, IDynDoubleTree, new() {
        #region constructors

        public DynDoubleTreeBase() : base() {
            // Uses T's parameterless constructor; the event hooks below depend on m_control being
            // set first, since DControl reads it.
            m_control = (T)Activator.CreateInstance (typeof (T));
            DControl.nodeSelected += this.DControl_nodeSelected;
            DControl.valueChanged += this.DControl_valueChanged;
        }

        #endregion constructors


        #region ControlSetup

        #region variables

        /// <summary>
        /// Being static in a generic class, there is one instance per closed generic type, created
        /// lazily by GetClassInfo.
        /// </summary>
        private static ClassInfo? m_classInfo;

        #endregion variables


        #region properties

        public T? DControl => this.m_control as T;

        public override ClassInfo ClassInfo => GetClassInfo();


        /// <summary>
        /// The value exposed to the layout is the editor's ToString text, or empty without an
        /// editor; assigning it has no effect.
        /// </summary>
        public override string GuiValue {
            get {
                if (DControl?.Editor != null) {
                    return DControl.Editor.ToString();
                }
                return string.Empty;
            }
            set {
            }
        }

        #endregion properties


        #region functions

        /// <summary>
        /// The attributes argument is not read.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a) => new FormsDynDoubleTree();

        /// <summary>
        /// The class info is built on the first call and reused after that.
        /// </summary>
        public static ClassInfo GetClassInfo() {
            if (m_classInfo == null) {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName ("dyndoubletree");
                m_classInfo.createControl = CreateDynControl;
            }
            return m_classInfo;
        }

        /// <summary>
        /// The base class sees every attribute first. Keys ending in Left or Right choose that side
        /// for the column heads, and any other key defaults to Left.
        /// </summary>
        public override void SetAttribute(string key, string val) {
            base.SetAttribute (key, val);
            TreeEn side = TreeEn.Left;
            if (key.EndsWith ("Left")) {
                side = TreeEn.Left;
            } else if (key.EndsWith ("Right")) {
                side = TreeEn.Right;
            } 
            switch(key) {
                case "width":
                    // Zero or negative sizes are ignored.
                    var width = DynLayoutTools.ToInt (val);
                    if (width > 0)
                        DControl.Width = width;
                    break;

                case "height":
                    var height = DynLayoutTools.ToInt (val);
                    if (height > 0)
                        DControl.Height = height;
                    break;

                case "splitterDistance":
                    DControl.Editor.SplitContainer.SplitterDistance = DynLayoutTools.ToInt (val);
                    break;


                // The value lists columns as name=width pairs separated by '|'. For example,
                // "Name=120|ID=-60" gives a 120-wide column and passes -60 on unchanged, which
                // AddColumnHeads treats as width 60 in its other argument pattern. Pieces without
                // exactly one '=' or with width 0 are dropped.
                case "columnsLeft":
                case "columnsRight":
                    var columns = new List<KeyValuePair<string, int>>();
                    var columnStr = val.Split ("|".ToCharArray());
                    if (columnStr == null || columnStr.Length == 0) {
                        return;
                    }
                    foreach (var col in columnStr) {
                        string[] nameValue = col.Split ("=".ToCharArray());
                        if (nameValue != null && nameValue.Length == 2) {
                            var value = DynLayoutTools.ToInt (nameValue[1]);
                            if (value != 0) {
                                columns.Add (new KeyValuePair<string, int> (nameValue[0], value));
                            }
                        }
                    }
                    DControl.AddColumnHeads (side, columns);
                    break;

                case "labelLeft": 
                    DControl.Editor.LabelLeft.Text = val;
                    break;

                case "labelRight":
                    DControl.Editor.LabelRight.Text = val;
                    break;
            }
        }

        public override void Reset() { }

        /// <summary>
        /// A key such as "AddNodes|right" chooses the side by its suffix ("left" in lower case,
        /// anything else is the right side); the switch compares the part before the suffix, and
        /// keys without a suffix target the left tree.
        /// </summary>
        public override void Set(string key, object? val) {
            string[]? param = null;
            TreeEn tree = TreeEn.Left;
            string[] keyArr = key.Split ("|".ToCharArray());
            if (keyArr.Length == 2) {
                tree = keyArr[1] == "left" ? TreeEn.Left : TreeEn.Right;
            }
            switch (keyArr[0]) {
                // After the nodes are loaded, the control is marked Loaded.
                case "AddNodes":
                    DControl.AddNodes (tree, (System.Collections.Generic.List < CNode >)val!);
                    SetState (ControlState.Loaded);
                    break;

                case "AddNode":
                    DControl.AddNode (tree, (CNode)val!);
                    break;

                case "RemoveNode":
                    DControl.RemoveNode (tree, val!.ToString()!);
                    break;

                case "SelectedNodeID":
                    DControl.SetSelectedNodeID (tree, val!.ToString()!);
                    break;

                // The value is "column|direction", so "2|Ascending" sorts by column 2 ascending.
                // An unknown direction name falls back to Descending, and a value with other than
                // two parts does nothing.
                case "Sort":
                    var col = 0;
                    var dir = DevComponents.AdvTree.eSortDirection.Descending;
                    param = val?.ToString()!.Split ("|".ToCharArray());
                    if (param == null || param.Length != 2) {
                        return;
                    }
                    col = GuardedConvert.ToInt32 (param[0]);
                    switch (param[1]) {
                        case "None":
                            dir = DevComponents.AdvTree.eSortDirection.None;
                            break;
                        case "Ascending":
                            dir = DevComponents.AdvTree.eSortDirection.Ascending;
                            break;
                        case "Descending":
                            dir = DevComponents.AdvTree.eSortDirection.Descending;
                            break;
                    }
                    DControl.Sort (tree, col, dir);
                    break;

                // The value is "node|column|text" with a flat node index, so "3|1|Ready" sets
                // column 1 of flat node 3. Text containing '|' yields more than three parts and is
                // ignored.
                case "SetNodeText":
                    param = val?.ToString()!.Split ("|".ToCharArray());
                    if (param == null || param.Length != 3) {
                        return;
                    }
                    DControl.SetNodeText (tree, GuardedConvert.ToInt32 (param[0]), GuardedConvert.ToInt32 (param[1]), param[2]);
                    break;
            }
        }
        #endregion functions


        #region events

        /// <summary>
        /// A selection and a drop are reported the same way; the ID and control arguments are not
        /// passed on.
        /// </summary>
        private void DControl_nodeSelected(string id) => SendEventValueChanged();
        private void DControl_valueChanged(IDynControl idc) => SendEventValueChanged();
        #endregion events

        #endregion ControlSetup
    }
}
