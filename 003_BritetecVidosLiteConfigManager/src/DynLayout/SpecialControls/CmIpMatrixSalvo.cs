/*
 * Edits the camera sequences (salvos) of the keyboard configuration inside a dynamic-layout
 * control, with one row per salvo for its key and duration plus actions to add, remove and edit
 * its camera list. OnValueChanged routes each control event by target name: action targets call a
 * handler, while Key and Duration edits are written straight into the salvo at the row index.
 * LoadValues and SaveValues hand opcode lists to the base class, and IsValidData reports keys that
 * are used more than once. The camera list is edited either in a two-tree drag-and-drop dialog,
 * whose event handlers build right-tree nodes and renumber steps, or as comma-separated text. Add
 * and Remove change the salvo list and then rebuild the rows with InitGUI.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using static Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

using RcpPlusOpCode = Britetec.RcpPlus.OpCode;


namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmIpMatrixSalvo : CmIpMatrixBase
    {
        // static Members/Methods
        protected static ClassInfo m_classInfo = null;

        /// <summary>
        /// Upper bound of the free-key search in Add, whose lower bound is 1.
        /// </summary>
        public const ushort MaxSalvoKeys = 32;

        /// <summary>
        /// Running counter behind GetCreateRightTreeNodeID; it only grows, so every right-tree node
        /// made by this instance gets a new id.
        /// </summary>
        private int m_rightTreeNodeID = 0;
        /// <summary>
        /// Set by Editor_dragDropHandleNodes when a drop leaves step numbers out of order;
        /// Editor_dragDropDone reads it to decide whether to renumber.
        /// </summary>
        private bool m_updateEditorRightTreeSteps = false;



        protected override void OnValueChanged(IDynControl iDynControl)  
        {
            // The flag is set only at the end of InitGUI, so events raised before the first full
            // InitGUI, including those from filling the controls, do not write back into the
            // salvos.
            if (!m_guiInitialized)
                return;

            base.OnValueChanged(iDynControl);

            CmTarget target = ControlManagerTools.Parse(iDynControl);
            switch (target.Name)
            {
                // Action targets clear IsValueChanged so that pressing the button does not count
                // as an edit, and they return before SetValueChanged; each handler calls
                // SetValueChanged itself, and only when it changes data.
                case "Add": { iDynControl.IsValueChanged = false; Add(); return; }
                case "Remove": { iDynControl.IsValueChanged = false; Remove((ushort)target.Index); return; }
                case "Cameras": { iDynControl.IsValueChanged = false; EditCamera((ushort)target.Index); return; }
                case "EditCameras": { iDynControl.IsValueChanged = false; EditCameraSalvo((ushort)target.Index); return; }
            }

            // The control is marked changed before the salvo lookup, so it is marked even when no
            // salvo exists at that index.
            SetValueChanged();
            // target.Index is the row index that InitGUI composed into the target name, counted
            // from 0 in salvo-list order.
            ConfKbdConfigSalvo2 salvo = m_valueCollection.KbdConfig.GetSalvoByIndex((ushort)target.Index);
            if (salvo == null)
                return;

            switch (target.Name)
            {
                case "Key": { salvo.Key = GuardedConvert.ToUInt16(iDynControl.ValueString, 10); return; }
                case "Duration": { salvo.Duration = GuardedConvert.ToUInt16(iDynControl.ValueString, 10); return; }
            }
        }



        #region Publics

        // This Method is called dynamically via reflection and uniquely identifies a class.
        public static IDynControl CreateDynControl(Attributes a)
        {
            // The attributes are not used; every call returns a fresh control.
            return new CmIpMatrixSalvo();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmIpMatrixSalvo();
        }


        /// <summary>
        /// Registers the lowercase class name and routes both the desktop and the web factory
        /// delegates to CreateDynControl.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmipmatrixsalvo");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }

            return m_classInfo;
        }

        // This Method is called dynamically via reflection and uniquely identifies a class. This method is called by addin.cs.
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }


        public override void LoadValues()
        {
            var rqCol = new List<KeyValuePair<RcpPlusOpCode, ushort>>();
            // Each pair is an opcode and a number that are passed unchanged to the base
            // LoadValues.
            rqCol.Add(new KeyValuePair<RcpPlusOpCode, ushort>((RcpPlusOpCode)0xE20B0430u, 0));
            rqCol.Add(new KeyValuePair<RcpPlusOpCode, ushort>((RcpPlusOpCode)0xE21D0C30u, 0));
            rqCol.Add(new KeyValuePair<RcpPlusOpCode, ushort>((RcpPlusOpCode)0xE21A0C30u, 5));

            LoadValues(rqCol);
        }

        public override void SaveValues()
        {
            var svCol = new List<RWValueContainer>();
            // Only the salvo part of the keyboard configuration is written, serialized by
            // GetByteArray with TypeEn.Salvo.
            svCol.Add(new RWValueContainer((RcpPlusOpCode)0xE21A0C31u, 4, m_valueCollection.KbdConfig.GetByteArray(ConfKbdConfig.TypeEn.Salvo)));

            SaveValues(svCol);
        }

        public override bool IsValidData()
        {
            // Eingaben prüfen.
            Dictionary<ushort, int> ht = new Dictionary<ushort, int>();

            int anz = 0;
            // Counts how often each key occurs: on a miss TryGetValue sets anz to 0 and the key is
            // stored with 1, and on a hit anz holds the current count and is increased. For
            // example, keys 1, 2, 1 give {1: 2, 2: 1}.
            foreach (ConfKbdConfigSalvo2 salvo in m_valueCollection.KbdConfig.Salvos)
            {
                if (!ht.TryGetValue(salvo.Key, out anz))
                    ht.Add(salvo.Key, 1);
                else
                {
                    anz++;
                    ht[salvo.Key] = anz;
                }
            }

            foreach (var keyVal in ht)
            {
                // Only the first key found with a count above 1 is reported before returning
                // false; an empty salvo list passes.
                if (keyVal.Value > 1)
                {
                    TopMostMessageBox.Show(string.Format(tr("Camera sequence key \"{0}\" is used more than once.\nAssign unique keys!"), keyVal.Key), tr("Save camera sequences"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }

            return true;
        }

        #endregion Publics



        #region Treenodes

        private int GetCreateRightTreeNodeID()
        {
            // Increment comes first, so the first id handed out is 1.
            m_rightTreeNodeID++;
            return m_rightTreeNodeID;
        }

        #endregion Treenodes



        #region Controls

        protected string GetCameraName(ushort cameraKey)
        {
            // Falls back to a translated placeholder when the key is not in the camera list;
            // otherwise the base overload names the camera.
            ConfKbdConfigCameraStr cam = m_valueCollection.KbdConfig.GetCameraByKey(cameraKey);
            if (cam == null)
                return tr("<Camera not found>");

            return GetCameraName(cam);
        }


        protected override void InitGUI()
        {
            // Without a device nothing is built and m_guiInitialized stays false, so
            // OnValueChanged ignores every event.
            if (m_device == null)
                return;

            // Establish assigment for cam lists.
            ValueMapCreator creator = new ValueMapCreator();
            int i = 0;
            foreach (ConfKbdConfigSalvo2 cam in m_valueCollection.KbdConfig.Salvos)
            {
                // One value-map entry per salvo, "0", "1", and so on; these are the row indices
                // that later come back as target indexes.
                creator.Add(i.ToString());
                i++;
            }

            // Layout is suspended while the rows are created and filled and resumed once, after
            // the loop.
            this.SuspendLayout();
            SetValmapControls(creator.Create(1));

            i = 0;
            foreach (ConfKbdConfigSalvo2 salvo in m_valueCollection.KbdConfig.Salvos)
            {
                // Key.
                GetSlave(ControlManagerTools.ComposeTarget(i, "Key")).ValueString = salvo.Key.ToString();

                GetSlave(ControlManagerTools.ComposeTarget(i, "Duration")).ValueString = salvo.Duration.ToString();

                i++;
            }

            this.ResumeLayout();

            m_guiInitialized = true;
        }


        private CNode CreateNodeCameraLeft(ushort key, string name)
        {
            // The camera key is used for both name arguments and as the tag, and the columns show
            // number and name.
            CNode node = new CNode(key.ToString(), key.ToString(), key);
            node.ColText = new SortedList<int, string>();
            node.ColText.Add(0, key.ToString());
            node.ColText.Add(1, name);
            return node;
        }

        private CNode CreateNodeCameraRight(int id, ushort salvoIndex, ushort key, string name)
        {
            // Column 0 shows the step number, the tag holds the camera key, and the running id
            // takes the place of the repeated key used by left nodes, so entries for the same
            // camera in several steps still differ.
            CNode node = new CNode(salvoIndex.ToString(), id.ToString(), key);
            node.ColText = new SortedList<int, string>();
            node.ColText.Add(0, salvoIndex.ToString());
            node.ColText.Add(1, key.ToString());
            node.ColText.Add(2, name);
            return node;
        }



        void Add()
        {
            // Collects the keys already in use so that the new salvo gets the first key between 1
            // and MaxSalvoKeys that is still free; if none is free, nothing is added and nothing
            // changes.
            HashSet<ushort> _keys = new HashSet<ushort>();
            foreach (ConfKbdConfigSalvo2 existing in m_valueCollection.KbdConfig.Salvos)
            {
                _keys.Add(existing.Key);
            }

            ushort salvoKey = 0;
            if (!Ut.GetFirstFreeValue(ref salvoKey, _keys, 1, MaxSalvoKeys))
                return;

            ConfKbdConfigSalvo2 salvo = new ConfKbdConfigSalvo2(5, 1, 1, salvoKey);
            m_valueCollection.KbdConfig.Salvos.Add(salvo);

            // InitGUI rebuilds the rows so that the new salvo gets its own Key and Duration
            // controls.
            InitGUI();
            SetValueChanged();
        }


        void Remove(ushort index)
        {
            ConfKbdConfigSalvo2 salvo = m_valueCollection.KbdConfig.GetSalvoByIndex(index);
            if (salvo == null)
                return;

            // The prompt names the salvo by its key, not by its row index.
            DialogResult dlgResult = TopMostMessageBox.Show(string.Format(tr("Do you want to remove sequence \"{0}\"?"), salvo.Key), tr("Remove Sequence"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dlgResult != DialogResult.Yes)
                return;

            m_valueCollection.KbdConfig.Salvos.Remove(salvo);

            // Rebuilding after removal renumbers the rows, so later salvos move up one index.
            InitGUI();
            SetValueChanged();
        }


        void EditCamera(ushort index)
        {
            ConfKbdConfigSalvo2 salvo = m_valueCollection.KbdConfig.GetSalvoByIndex(index);
            if (salvo == null)
                return;

            // The left tree lists every configured camera and the right tree lists the steps of
            // this salvo; the salvo changes only when the dialog ends with OK.
            DoubleTreeEditorDialog editDlg = new DoubleTreeEditorDialog(new InitialParams(ControlCapabilitiesEn.CreateLabel), new InitialParams(ControlCapabilitiesEn.CreateLabel));
            editDlg.Width = 700;
            editDlg.Text = tr("Edit camera list");
            editDlg.Editor.SplitContainer.SplitterDistance = 300;
            editDlg.Editor.LabelLeft.Text = tr("Available devices");
            editDlg.Editor.LabelRight.Text = tr("Allocated devices");
            // Both handlers stay attached to this dialog's editor, and the dialog is disposed once
            // it closes.
            editDlg.Editor.dragDropHandleNodes += Editor_dragDropHandleNodes;
            editDlg.Editor.dragDropDone += Editor_dragDropDone;

            //LEFT
            editDlg.Editor.TreeControlLeft.TreeView.MultiSelect = false;
            editDlg.Editor.TreeControlLeft.AllowDrop = true;
            editDlg.Editor.TreeControlLeft.DragDropEnabled = false;
            editDlg.Editor.TreeControlLeft.NoDropToOwnTree = true;
            editDlg.Editor.TreeControlLeft.NoDropToChildNodes = true;

            List<KeyValuePair<string, int>> captionTupleList = new List<KeyValuePair<string, int>>();
            captionTupleList.Add(new KeyValuePair<string, int>(tr("No"), -20));
            captionTupleList.Add(new KeyValuePair<string, int>(tr("Name"), -70));
            editDlg.Editor.TreeControlLeft.AddColumnHeads(captionTupleList);

            List<CNode> nodeCollectionLeft = new List<CNode>();
            foreach (ConfKbdConfigCameraStr cam in m_valueCollection.KbdConfig.Cameras)
            {
                nodeCollectionLeft.Add(CreateNodeCameraLeft(cam.Key, GetCameraName(cam)));
            }
            editDlg.Editor.TreeControlLeft.AddNodes(nodeCollectionLeft, true);



            //RIGHT
            editDlg.Editor.TreeControlRight.TreeView.MultiSelect = true;
            editDlg.Editor.TreeControlRight.AllowDrop = true;
            editDlg.Editor.TreeControlRight.DragDropEnabled = false;
            editDlg.Editor.TreeControlRight.NoDropToChildNodes = true;

            captionTupleList.Clear();
            captionTupleList.Add(new KeyValuePair<string, int>(tr("Step"), -20));
            captionTupleList.Add(new KeyValuePair<string, int>(tr("No"), -20));
            captionTupleList.Add(new KeyValuePair<string, int>(tr("Name"), -50));
            editDlg.Editor.TreeControlRight.AddColumnHeads(captionTupleList);


            // The list is reused for the right tree, and steps are numbered from 1 in
            // CameraTableKeys order.
            nodeCollectionLeft.Clear();
            ushort step = 1;
            foreach (ushort key in salvo.CameraTableKeys)
            {
                nodeCollectionLeft.Add(CreateNodeCameraRight(GetCreateRightTreeNodeID(), step, key, GetCameraName(key)));
                step++;
            }
            editDlg.Editor.TreeControlRight.AddNodes(nodeCollectionLeft, true);



            List<CNode> destNodes = null;
            DialogResult result = editDlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                // On any result other than OK, destNodes stays null and the salvo is left
                // unchanged.
                destNodes = editDlg.Editor.TreeControlRight.GetNodes();
            }
            editDlg.Dispose();

            if (destNodes == null)
                return;

            List<ushort> cameras = new List<ushort>();
            foreach (CNode camNode in destNodes)
            {
                // The order of the right-tree nodes becomes the new step order, and each node's
                // tag holds its camera key as a ushort.
                cameras.Add(GuardedConvert.ToUInt16((ushort)camNode.Tag));
            }

            salvo.CameraTableKeys = cameras;

            SetValueChanged();
        }


        void EditCameraSalvo(ushort index)
        {
            ConfKbdConfigSalvo2 salvo = m_valueCollection.KbdConfig.GetSalvoByIndex(index);
            if (salvo == null)
                return;


            // Joins the keys with commas, for example keys 3, 7, 12 give "3,7,12".
            StringBuilder sbCams = new StringBuilder();
            foreach (ushort key in salvo.CameraTableKeys)
            {
                if (sbCams.Length > 0)
                    sbCams.Append(",");

                sbCams.Append(key.ToString());
            }

            //edit camlist
            string str = "";
            TextViewer dlg = new TextViewer(sbCams.ToString(), 3, false, false);
            dlg.Width = 1000;
            dlg.Text = tr("Edit camera list");
            DialogResult result = dlg.ShowDialog();
            // The dialog is disposed on both paths, and the text is read before disposal.
            if (result == DialogResult.OK)
            {
                str = dlg.Value;
                dlg.Dispose();
            }
            else
            {
                dlg.Dispose();
                return;
            }



            // Splits on commas, trims spaces and keeps only the numeric items, so "3, x,7" becomes
            // 3 and 7; keys are not checked against the camera list.
            string[] camKeys = str.Split(",".ToCharArray());
            List<ushort> cameras = new List<ushort>();
            foreach (string key in camKeys)
            {
                string num = key.Trim(' ');
                if (StringTools.IsNumber(num))
                {
                    cameras.Add(GuardedConvert.ToUInt16(num, 10));
                }
            }

            salvo.CameraTableKeys = cameras;

            SetValueChanged();
        }





        #region Editor_Event





        /// <summary>
        /// Returns one result per dragged node and fills it in only when the drop target is the
        /// right tree, so a drop onto the left tree leaves each result as constructed.
        /// </summary>
        private List<DragDropHandleNodesResult> Editor_dragDropHandleNodes(DragDropHandleNodesEventArgs e)
        {
            List<DragDropHandleNodesResult> result = new List<DragDropHandleNodesResult>();
            foreach (CNode sourceNode in e.SourceNodes)
            {
                DragDropHandleNodesResult ddhndResult = new DragDropHandleNodesResult(sourceNode);
                result.Add(ddhndResult);


                if (e.DestinationTree.Name == "TreeControlRight")
                {
                    // In both trees a node's tag is its camera key.
                    ushort camKey = GuardedConvert.ToUInt16(sourceNode.Tag);

                    if (e.SourceTree.Name == "TreeControlRight") //right to right
                    {
                        // A drop onto empty space gives a node labeled with the source position
                        // plus one and requests renumbering; a drop onto a node swaps the two
                        // cameras, so steps A, B, C with A dropped on C become C, B, A.
                        if (e.DestinationNode == null)
                        {
                            ddhndResult.NewDestinationNode = CreateNodeCameraRight(GetCreateRightTreeNodeID(), (ushort)(sourceNode.Index + 1), camKey, GetCameraName(camKey));
                            m_updateEditorRightTreeSteps = true;
                        }
                        else
                        {
                            ushort camKeySource = GuardedConvert.ToUInt16(e.DestinationNode.Tag);

                            //swap source position
                            ddhndResult.NewSourceNode = CreateNodeCameraRight(GetCreateRightTreeNodeID(), (ushort)(sourceNode.Index + 1), camKeySource, GetCameraName(camKeySource));
                            ddhndResult.ReplaceSourceNode = sourceNode;

                            //add to dest position
                            ddhndResult.NewDestinationNode = CreateNodeCameraRight(GetCreateRightTreeNodeID(), (ushort)(e.DestinationNode.Index + 1), camKey, GetCameraName(camKey));
                            ddhndResult.ReplaceDestinationNode = e.DestinationNode;
                        }
                    }
                    else
                    {
                        // From the left tree, a drop onto empty space appends a node labeled count
                        // plus one, so no renumbering is needed; a drop onto a node inserts there
                        // and shifts later steps, so renumbering is requested.
                        if (e.DestinationNode == null)
                        {
                            ddhndResult.NewDestinationNode = CreateNodeCameraRight(GetCreateRightTreeNodeID(), (ushort)(e.DestinationTree.TreeView.Nodes.Count + 1), camKey, GetCameraName(camKey));
                        }
                        else
                        {
                            ddhndResult.NewDestinationNode = CreateNodeCameraRight(GetCreateRightTreeNodeID(), (ushort)(e.DestinationNode.Index + 1), camKey, GetCameraName(camKey));
                            m_updateEditorRightTreeSteps = true;
                        }

                        // The camera stays in the available list, so the same camera can be added
                        // to several steps.
                        ddhndResult.RemoveSourceNode = false;
                    }
                }
            }

            return result;
        }


        void Editor_dragDropDone(DoubleTreeEditor editor)
        {
            if (!m_updateEditorRightTreeSteps)
                return;

            // Update the right tree left index. (Camera steps)
            int i = 1;
            // Rewrites each right node's text to 1..n in tree order, which restores consecutive
            // step numbers after inserts and moves.
            foreach (DBTreeListViewNode nodeRight in editor.TreeControlRight.TreeView.Nodes)
            {
                nodeRight.Text = i.ToString();
                i++;
            }
        }
        #endregion

        #endregion
    }
}
