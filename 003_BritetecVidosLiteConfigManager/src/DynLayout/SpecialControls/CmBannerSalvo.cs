/*
 * Lets the user manage banner sequences (salvos): a list of sequence IDs with durations that can
 * be added, removed, and given an ordered list of banner IDs. The banner list is edited either as
 * comma-separated text or in a two-tree drag-and-drop dialog. Values arrive through LoadValues,
 * and OnValuesLoaded then calls InitGUI, which fills the controls and sets m_guiInitialized. Only
 * after that does OnValueChanged act on user input. The drag dialog needs the banners first, so
 * the first "Salvos" click starts a download and stores the salvo ID in m_editSalvoID;
 * OnBannersDownloaded then starts a one-shot timer whose tick opens EditSalvo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls;
using static Britetec.VidosLite.ConfigManager.Controls.DoubleTreeEditor;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmBannerSalvo : CmBannerBase
	{
        #region smart client dyn

        protected static ClassInfo m_classInfo;

        /// <summary>
        /// Any event that fires while InitGUI writes slave values comes before m_guiInitialized is
        /// set, so it is dropped rather than taken as a user edit.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
		{
			if(!m_guiInitialized)
				return;

			base.OnValueChanged(iDynControl);

			// The parsed target name picks the action and its index carries the salvo ID.
			// Button-like targets clear IsValueChanged so that pressing them alone does not leave
			// that control flagged as changed.
			CmTarget target = ControlManagerTools.Parse(iDynControl);
            switch(target.Name) {
			case "Add":
				iDynControl.IsValueChanged = false;
				Add();
				break;
			case "Remove":
				iDynControl.IsValueChanged = false;
				Remove((ushort)target.Index);
				break;
			case "Salvos":
				iDynControl.IsValueChanged = false;
				// A click in state None starts the banner download and remembers which salvo to
				// open. A click while Downloading does nothing. A click in state Finished opens
				// the editor at once.
				switch(m_bannerState) {
				case DownloadBannerStateEn.None:
					m_bannerState = DownloadBannerStateEn.Downloading;
					m_editSalvoID = (ushort)target.Index;
					DownloadBanners();
					FlyingInfoDialogManager.Add(DOWNLOAD_BANNERS_INFO_DLG, tr("Banner Sequences"), tr("Downloading banners..."), -1, FormStartPosition.CenterScreen);
                    break;
				case DownloadBannerStateEn.Finished:
					EditSalvo((ushort)target.Index);
					break;
				}
				break;
			case "Edit":
				iDynControl.IsValueChanged = false;
				EditBannerSalvo((ushort)target.Index);
				break;
			// Any other target marks the page as changed and is treated as a per-salvo field. An
			// unknown salvo ID is ignored, and only "Duration" is written back, parsed in base 10
			// into CycleTime.
			default:
                SetValueChanged();
                ConfBannerSalvo salvo = m_valueCollection.Salvos.GetSalvo((ushort)target.Index);
                if(salvo == null)
					break;

				switch(target.Name) {
				case "Duration":
					salvo.CycleTime = GuardedConvert.ToUInt16(iDynControl.ValueString, 10);
					break;
				}
				break;
			}
		}

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

		public CmBannerSalvo()
		{
			// This 500 ms timer delays opening the sequence editor until after the download info
			// dialog has been removed.
			m_dlgTimer = new Timer();
			m_dlgTimer.Tick += new EventHandler(ProgressTimerEventProcessor);
			m_dlgTimer.Interval = 500;
		}

		/// <summary>
		/// Both factories ignore their arguments and return a fresh instance.
		/// </summary>
		public static IDynControl CreateDynControl(Attributes a)
		{
			return new CmBannerSalvo();
		}

		public static IDynControl CreateDynControlParams()
		{
			return new CmBannerSalvo();
		}

		public static ClassInfo GetClassInfo()
		{
			// The ClassInfo is static, so it is built on the first call and then shared by every
			// instance.
			if(m_classInfo == null) {
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("cmbannersalvo");
				m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
				m_classInfo.createControl = (ClassInfo.CreateControlDelegate)CreateDynControl;
				m_classInfo.createWebControl = (ClassInfo.CreateControlDelegate)CreateDynControl;
			}

			return m_classInfo;
		}

		public override void LoadValues()
		{
			// Both reads use index 0 and are made through the base LoadValues.
			List<KeyValuePair<RcpPlus.OpCode, ushort>> opCodes = new List<KeyValuePair<RcpPlus.OpCode, ushort>>();
			opCodes.Add(new KeyValuePair<RcpPlus.OpCode, ushort>((RcpPlus.OpCode)0xE2410C30u, (ushort)0));
			opCodes.Add(new KeyValuePair<RcpPlus.OpCode, ushort>((RcpPlus.OpCode)0xE2460C30u, (ushort)0));
			LoadValues(opCodes);
		}

		public override void SaveValues()
        {
			// The whole salvo list is written as a single byte array under one opcode, with
			// m_reloadResourceView set beforehand.
			m_reloadResourceView = true;
			List<RWValueContainer> values = new List<RWValueContainer>();
			values.Add(new RWValueContainer((RcpPlus.OpCode)0xE2460C31u, 0, m_valueCollection.Salvos.GetByteArray(), RcppDataType.None));
			SaveValues(values);
		}

		/// <summary>
		/// The banner ID serves as both node key and text, and the banner image is shown in the
		/// tooltip.
		/// </summary>
		private CNode CreateNodeTreeLeft(ushort id, Image img)
		{
			CNode node = new CNode(id.ToString(), id.ToString(), null);
			node.ToolTipTextHeader = id.ToString();
			node.ToolTipBodyImage = img;
			return node;
		}

		/// <summary>
		/// The step goes to column 0 and Tag, and the ID goes to column 1. For example, step 2 with
		/// ID 7 gives columns "2" and "7" and the tooltip header "ID 7".
		/// </summary>
		private CNode CreateNodeTreeRight(int step, ushort id, Image img)
		{
			CNode node = new CNode(id.ToString(), id.ToString(), null);
			node.ColText = new SortedList<int, string>() { { 0, step.ToString() }, { 1, id.ToString() } };
			node.ToolTipTextHeader = "ID " + id.ToString();
			node.ToolTipBodyImage = img;
			node.Tag = step;
			return node;
		}

		protected override void OnValuesLoaded()
        {
			base.OnValuesLoaded();
			InitGUI();
		}

		protected override void OnBannersDownloaded()
		{
			// Continues only when a "Salvos" click set m_editSalvoID; otherwise the state stays as
			// it is.
			if(m_editSalvoID == 0)
				return;

			m_bannerState = DownloadBannerStateEn.Finished;
			FlyingInfoDialogManager.Remove(DOWNLOAD_BANNERS_INFO_DLG);
			// The editor is not opened here; the timer tick opens it after the info dialog has
			// been removed.
			m_dlgTimer.Start();
		}

		protected override void InitGUI()
		{
            // The value map holds one row per salvo ID. It is cleared with an empty map before the
            // new one is applied, and then each row's ID and Duration slaves are filled.
            ValueMapCreator vc = new ValueMapCreator();
            foreach(ConfBannerSalvo item in m_valueCollection.Salvos.Items) {
                vc.Add(item.BannerIdentiefer.ToString());
            }

            SuspendLayout();

            SetValmapControls("");
            SetValmapControls(vc.Create(1));

            foreach (ConfBannerSalvo item in m_valueCollection.Salvos.Items) {
                GetSlave(ControlManagerTools.ComposeTarget(item.BannerIdentiefer, "ID")).ValueString = item.BannerIdentiefer.ToString();
				GetSlave(ControlManagerTools.ComposeTarget(item.BannerIdentiefer, "Duration")).ValueString = item.CycleTime.ToString();
			}

            // Without any banners, "Add" is disabled, since a new salvo takes its first banner
            // from that collection.
            GetSlave("Add").AlwaysDisabled = m_valueCollection.Banners.Count == 0;

            ResumeLayout();

            m_guiInitialized = true;
		}

		private void Add()
		{
            // The lowest ID from 1 to MaxSalvoIDs that is not yet used is chosen; when all 16 are
            // taken, nothing is added.
            HashSet<ushort> used = new HashSet<ushort>();
            foreach(ConfBannerSalvo item in m_valueCollection.Salvos.Items) {
				used.Add(item.BannerIdentiefer);
			}

            ushort next = 0;
            if(!Ut.GetFirstFreeValue(ref next, used, 1, MaxSalvoIDs)) {
                return;
            }

            // The initial banner is the first key of Banners, or 1 when that collection is empty.
            ushort firstPrimaryBanner = 1;
            if(m_valueCollection.Banners.Count > 0) {
                firstPrimaryBanner = m_valueCollection.Banners.FirstOrDefault().Key;
            }

            m_valueCollection.Salvos.Items.Add(new ConfBannerSalvo((ushort)1, next, firstPrimaryBanner, (ushort)5));

            // Items is rebuilt in ascending ID order. For example, existing IDs 1 and 3 plus a new
            // ID 2 give 1, 2, 3. The new ID came from the free set, so SortedList.Add does not
            // meet a duplicate key.
            var sort = new SortedList<ushort, ConfBannerSalvo>();
            foreach(var item in m_valueCollection.Salvos.Items) {
                sort.Add(item.BannerIdentiefer, item);
            }

            m_valueCollection.Salvos.Items.Clear();
            foreach(var item in sort) {
                m_valueCollection.Salvos.Items.Add(item.Value);
            }

            InitGUI();
			SetValueChanged();
		}

		private void Remove(ushort id)
		{
			ConfBannerSalvo salvo = m_valueCollection.Salvos.GetSalvo(id);

            if(salvo == null)
				return;

			DialogResult ret = TopMostMessageBox.Show(string.Format(tr("Do you want to remove sequence \"{0}\"?"), salvo.BannerIdentiefer), tr("Remove Sequence"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			// The salvo is removed only when the user answers Yes.
			if(ret != DialogResult.Yes)
				return;

            m_valueCollection.Salvos.Remove(id);
			InitGUI();
			SetValueChanged();
		}

		private void EditBannerSalvo(ushort id)
		{
			ConfBannerSalvo salvo = m_valueCollection.Salvos.GetSalvo(id);
			if(salvo == null)
				return;

            // The banner IDs are joined with commas, for example "3,5,7", for the text editor.
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            foreach(ushort val in salvo.BannerIDs) {
                if(strBuilder.Length > 0)
                    strBuilder.Append(",");
                strBuilder.Append(val.ToString());
            }

            string value;
            TextViewer tw = new TextViewer(strBuilder.ToString(), 3, false, false);
            tw.Width = 1000;
            tw.Text = tr("Edit banner sequence");
            DialogResult res = tw.ShowDialog();
            if(res == DialogResult.OK) {
                value = tw.Value;
                tw.Dispose();
            }
            else {
                tw.Dispose();
                return;
            }

            // After OK, the list is cleared and rebuilt from the comma-separated tokens with
            // spaces trimmed. Tokens that fail IsNumber are dropped, so " 4, x,6" gives [4, 6] and
            // empty text gives an empty sequence. Cancel leaves the salvo unchanged.
            string[] vals = value.Split(",".ToCharArray());
            salvo.BannerIDs.Clear();
            foreach(string nr in vals) {
                string parsedVal = nr.Trim(' ');
                if(StringTools.IsNumber(parsedVal)) {
                    salvo.BannerIDs.Add(GuardedConvert.ToUInt16(parsedVal, 10));
                }
            }

            SetValueChanged();
        }
		
		private void EditSalvo(ushort id)
		{
			List<KeyValuePair<string, int>> tlhList = new List<KeyValuePair<string, int>>();
			List<CNode> nodeList = new List<CNode>();

			ConfBannerSalvo salvo = m_valueCollection.Salvos.GetSalvo(id);
			if(salvo == null)
				return;

			// The dialog is kept in a field so that the drag handlers can reach it. It is set back
			// to null after disposal, so late handler calls return null.
			m_editDlg = new DoubleTreeEditorDialog(new InitialParams(ControlCapabilitiesEn.CreateLabel), new InitialParams(ControlCapabilitiesEn.CreateLabel));
			m_editDlg.Width = 700;
			m_editDlg.Text = tr("Edit banner sequence");

			m_editDlg.Editor.SplitContainer.SplitterDistance = 300;
			m_editDlg.Editor.LabelLeft.Text = tr("Available banners");
			m_editDlg.Editor.LabelRight.Text = tr("Allocated banners");

			m_editDlg.Editor.dragDropHandleNodes += Editor_dragDropHandleNodes;
			m_editDlg.Editor.dragDropDone += Editor_dragDropDone;
			// OK stays disabled until at least one drag has been handled, so an unchanged dialog
			// cannot overwrite the sequence.
			m_editDlg.ButtonOK.Enabled = false;

			// create available banners
			// ------------------------
            m_editDlg.Editor.TreeControlLeft.TreeView.MultiSelect = false;
            m_editDlg.Editor.TreeControlLeft.AllowDrop = true;
			m_editDlg.Editor.TreeControlLeft.DragDropEnabled = false;
            m_editDlg.Editor.TreeControlLeft.NoDropToOwnTree = true;
            m_editDlg.Editor.TreeControlLeft.NoDropToChildNodes = true;
			m_editDlg.Editor.TreeControlLeft.ToolTipEnabled = true;

			tlhList.Clear();
			tlhList.Add(new KeyValuePair<string, int>(tr("Banner ID"), 100));
			m_editDlg.Editor.TreeControlLeft.AddColumnHeads(tlhList);

			nodeList.Clear();
			foreach(var item in m_valueCollection.Banners) {
				nodeList.Add(CreateNodeTreeLeft(item.Key, item.Value.Image));
			}

			m_editDlg.Editor.TreeControlLeft.AddNodes(nodeList, true);

			// create sequences
			// ----------------
			m_editDlg.Editor.TreeControlRight.TreeView.MultiSelect = true;
			m_editDlg.Editor.TreeControlRight.AllowDrop = true;
			m_editDlg.Editor.TreeControlRight.DragDropEnabled = false;
            m_editDlg.Editor.TreeControlRight.NoDropToChildNodes = true;
            m_editDlg.Editor.TreeControlRight.ToolTipEnabled = true;

			tlhList.Clear();
			tlhList.Add(new KeyValuePair<string, int>(tr("Step"), 100));
			tlhList.Add(new KeyValuePair<string, int>(tr("Banner ID"), 100));
			m_editDlg.Editor.TreeControlRight.AddColumnHeads(tlhList);

			nodeList.Clear();
            ushort step = 1;
			foreach(ushort bannerID in salvo.BannerIDs) {
				Banner banner;
				// A banner ID that is not found in Banners is still listed, just without an image.
				m_valueCollection.Banners.TryGetValue(bannerID, out banner);
                nodeList.Add(CreateNodeTreeRight(step, bannerID, banner != null ? banner.Image : null));
                step++;
			}

			m_editDlg.Editor.TreeControlRight.AddNodes(nodeList, true);

			List<CNode> nodes = null;

			// oeffne dialog
			// -------------
			DialogResult res = m_editDlg.ShowDialog();
			if(res == DialogResult.OK) {
				// On OK, the right tree's node IDs in their current order become the new
				// BannerIDs; on any other result the salvo is left untouched.
				nodes = m_editDlg.Editor.TreeControlRight.GetNodes();
			}

			m_editDlg.Dispose();
			m_editDlg = null;

			if(nodes == null)
				return;

			salvo.BannerIDs.Clear();
			foreach(CNode node in nodes) {
				salvo.BannerIDs.Add(GuardedConvert.ToUInt16(node.ID, 10));
			}

			SetValueChanged();
		}

		/// <summary>
		/// Only drops into the right tree produce new nodes. Within the right tree, a drop on empty
		/// space rebuilds the node, and a drop on another node swaps the two entries' banner IDs. A
		/// drop from the left tree adds a copy at the end, numbered count+1, or at the target
		/// position, and keeps the source node, so one banner can appear in several steps.
		/// </summary>
		private List<DragDropHandleNodesResult> Editor_dragDropHandleNodes(DragDropHandleNodesEventArgs e)
		{
			if(m_editDlg == null)
				return null;

			m_editDlg.ButtonOK.Enabled = true;

			List<DragDropHandleNodesResult> result = new List<DragDropHandleNodesResult>();

			foreach(CNode srcNode in e.SourceNodes) {
                DragDropHandleNodesResult nodeResult = new DragDropHandleNodesResult(srcNode);
                result.Add(nodeResult);

                if(e.DestinationTree.Name == "TreeControlRight") {
					if(e.SourceTree.Name == "TreeControlRight") {
                        if(e.DestinationNode == null) {
                            nodeResult.NewDestinationNode = CreateNodeTreeRight((ushort)(srcNode.Index + 1), GuardedConvert.ToUInt16(srcNode.ID, 10), srcNode.ToolTipBodyImage);
                            // Set wherever the step numbers may no longer match the order, so that
                            // Editor_dragDropDone renumbers them.
                            m_updateEditorRightTreeSteps = true; 
                        }
						else {
                            nodeResult.NewSourceNode = CreateNodeTreeRight((ushort)(srcNode.Index + 1), GuardedConvert.ToUInt16(e.DestinationNode.ID, 10), e.DestinationNode.ToolTipBodyImage);
                            nodeResult.ReplaceSourceNode = srcNode;
							nodeResult.NewDestinationNode = CreateNodeTreeRight((ushort)(e.DestinationNode.Index + 1), GuardedConvert.ToUInt16(srcNode.ID, 10), srcNode.ToolTipBodyImage);
							nodeResult.ReplaceDestinationNode = e.DestinationNode;
						}
					}
					else {
						if(e.DestinationNode == null) {
							nodeResult.NewDestinationNode = CreateNodeTreeRight((ushort)(e.DestinationTree.TreeView.Nodes.Count + 1), GuardedConvert.ToUInt16(srcNode.ID, 10), srcNode.ToolTipBodyImage);
						}
						else {
                            nodeResult.NewDestinationNode = CreateNodeTreeRight((ushort)(e.DestinationNode.Index + 1), GuardedConvert.ToUInt16(srcNode.ID, 10), srcNode.ToolTipBodyImage);
                            m_updateEditorRightTreeSteps = true;
                        }
						nodeResult.RemoveSourceNode = false;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Renumbers the right tree's top-level node texts as 1..n in display order, but only after
		/// a drag that set the renumber flag.
		/// </summary>
		private void Editor_dragDropDone(DoubleTreeEditor editor)
		{
			if(!m_updateEditorRightTreeSteps)
				return;

			int step = 1;
			foreach(DBTreeListViewNode node in editor.TreeControlRight.TreeView.Nodes) {
				node.Text = step.ToString();
				step++;
			}
        }

		private void ProgressTimerEventProcessor(Object myObject, EventArgs myEventArgs) 
        {
			// The timer is stopped first, so it fires only once per download.
			m_dlgTimer.Stop();

			// der start der editierung
			if(m_editSalvoID == 0)
				return;

			EditSalvo(m_editSalvoID);
			// m_editSalvoID is cleared so that later download completions do not reopen the
			// editor.
			m_editSalvoID = 0;
		}

        public enum DownloadBannerStateEn
        {
			None,
			Downloading,
			Finished
        }
        #endregion

        /// <summary>
        /// This is the upper bound of the free-ID search in Add.
        /// </summary>
        public const ushort MaxSalvoIDs = 16;

        private bool m_updateEditorRightTreeSteps = false;

        private const string DOWNLOAD_BANNERS_INFO_DLG = "DOWNLOAD_BANNERS_INFO_DLG";

        private DoubleTreeEditorDialog m_editDlg;
        private DownloadBannerStateEn m_bannerState = DownloadBannerStateEn.None;
        private ushort m_editSalvoID = 0;
        System.Windows.Forms.Timer m_dlgTimer;
    }
}
