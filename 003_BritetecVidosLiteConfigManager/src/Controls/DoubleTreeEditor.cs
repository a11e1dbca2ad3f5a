/*
 * Shows two trees side by side in a split container and moves nodes between them, or within one
 * tree, by drag and drop. The constructor builds each side as a column holding an optional label,
 * filter and button bar above the tree, and pads a side with empty fixed-height rows so both trees
 * start at the same height. A drag starts in a tree's MouseMove and carries only the source side
 * as a TreeEn value; at drop time the handler reads that tree's current selection, finds the node
 * under the cursor and passes both to DoDragDropWork. DoDragDropWork either applies the per-node
 * answers of a dragDropHandleNodes subscriber or moves detached copies itself, updating both the
 * tree views and the CNode parent/child links, and then raises dragDropDone. Key, double-click and
 * button events are forwarded together with the DynTreeControl they came from.
 */
using DevComponents.DotNetBar;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	/// <summary>
	/// Class DoubleTreeEditor
	/// </summary>
	public class DoubleTreeEditor : UserControl
	{
		/// <summary>
		/// Names that match the Name properties the constructor gives the left and right tree
		/// controls.
		/// </summary>
		public class TreeID
		{
			public const string Left = @"TreeControlLeft";

			public const string Right = @"TreeControlRight";
		}

		/// <summary>
		/// Raised at the end of each drop that DoDragDropWork processes, whether a subscriber or
		/// the built-in copy-and-move placed the nodes.
		/// </summary>
		public delegate void DragDropDoneDelegate(DoubleTreeEditor editor);

		public delegate void TreeKeyUpDelegate(DoubleTreeEditor editor, DynTreeControl tree, System.Windows.Forms.KeyEventArgs e);

		public delegate void TreeMouseDoubleClickDelegate(DoubleTreeEditor editor, DynTreeControl tree, System.Windows.Forms.MouseEventArgs e);

		/// <summary>
		/// buttonID receives the clicked PictureBox's Name, which CreateButtonPanel sets to the
		/// button's tooltip text.
		/// </summary>
		public delegate void ButtonClickDelegate(DoubleTreeEditor editor, DynTreeControl tree, string buttonID);

		/// <summary>
		/// Answer from a dragDropHandleNodes subscriber for one dragged node, telling
		/// DoDragDropWork what to change in the source and destination trees.
		/// </summary>
		public class DragDropHandleNodesResult
		{
			public enum ResultEn
			{
				/// <summary>
				/// Ok applies the fields below; Ignore, like a null entry in the result list, makes
				/// DoDragDropWork skip the result entirely.
				/// </summary>
				Ok,
				Ignore
			}

			public ResultEn Result;

			public CNode SourceNode;

			/// <summary>
			/// NewSourceNode replaces ReplaceSourceNode in the source tree only when both are set,
			/// and in that case the source node is not removed whatever RemoveSourceNode says.
			/// </summary>
			public CNode NewSourceNode;

			public CNode ReplaceSourceNode;

			/// <summary>
			/// Consulted only when no source replacement is given; true by default, so the source
			/// node is taken out of its parent's ChildNodes and out of the source tree unless the
			/// subscriber sets this to false.
			/// </summary>
			public bool RemoveSourceNode = true;

			/// <summary>
			/// When null, nothing is added to the destination tree for this result.
			/// </summary>
			public CNode NewDestinationNode;

			/// <summary>
			/// When set, NewDestinationNode takes this node's place instead of being added or
			/// inserted.
			/// </summary>
			public CNode ReplaceDestinationNode;

			/// <summary>
			/// When not empty, the destination-tree node with this ID becomes the parent for this
			/// result and for all later results of the same drop.
			/// </summary>
			public string NewDestinationNodeParentID = "";

			public DragDropHandleNodesResult(CNode sourceNode)
			{
				SourceNode = sourceNode;
			}
		}

		/// <summary>
		/// SourceNodes carry an Index stamped from their view position; DestinationNode is the
		/// CNode under the drop point, or null on empty space, and is passed even when the
		/// destination tree refuses drops onto child nodes.
		/// </summary>
		public class DragDropHandleNodesEventArgs
		{
			public DoubleTreeEditor Editor;

			public DynTreeControl SourceTree;

			public List<CNode> SourceNodes = new List<CNode>();

			public DynTreeControl DestinationTree;

			public CNode DestinationNode;

			public DragDropHandleNodesEventArgs(DoubleTreeEditor editor, DynTreeControl sourceTree, List<CNode> sourceNodes, DynTreeControl destinationTree, CNode destinationNode)
			{
				Editor = editor;
				SourceTree = sourceTree;
				SourceNodes = sourceNodes;
				DestinationTree = destinationTree;
				DestinationNode = destinationNode;
			}
		}

		/// <summary>
		/// DoDragDropWork applies the returned results in list order against the live trees.
		/// </summary>
		public delegate List<DragDropHandleNodesResult> DragDropHandleNodesDelegate(DragDropHandleNodesEventArgs e);

		/// <summary>
		/// Bit flags that can be combined with |; CreateButtons is an alias with the same value as
		/// CreateButtonBar. The constructor tests CreateLabel, CreateFilter and CreateButtonBar
		/// with HasFlag.
		/// </summary>
		public enum ControlCapabilitiesEn : uint
		{
			CreateLabel = 1,
			CreateFilter = 2,
			CreateButtonBar = 4,
			CreateButtons = CreateButtonBar,
			CreateErrorLabel = 8,
			IsSorted = 16,
			Enabled = 32,
			Rename = 64
		}

		/// <summary>
		/// An image button in a side's button bar; TooltipText also serves as the button's
		/// identifier in buttonClick.
		/// </summary>
		public class DlgButton
		{
			public string TooltipText { get; set; } = "";


			public System.Drawing.Image Image { get; set; }

			public DlgButton(string tooltipText, System.Drawing.Image image)
			{
				TooltipText = tooltipText;
				Image = image;
			}
		}

		/// <summary>
		/// Settings for one side, read by the constructor; CreateButtonPanel takes the buttons from
		/// the Buttons property, and a null list gives an empty bar.
		/// </summary>
		public class InitialParams
		{
			public ControlCapabilitiesEn Capabilities { get; set; }

			public List<DlgButton> Buttons { get; set; }

			public InitialParams(ControlCapabilitiesEn capabilities, DlgButton buttons = null)
			{
				Capabilities = capabilities;
			}
		}

		/// <summary>
		/// Also the drag payload: the value tells the drop handlers which tree the drag started
		/// from.
		/// </summary>
		public enum TreeEn
		{
			Left,
			Right
		}

		private SplitContainer m_splitContainer;

		private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanelLeft;

		private System.Windows.Forms.Label m_labelLeft;

		private FilterControl m_filterControlLeft;

		private System.Windows.Forms.FlowLayoutPanel m_panelButtonsLeft;

		private DynTreeControl m_treeControlLeft;

		private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanelRight;

		private System.Windows.Forms.Label m_labelRight;

		private FilterControl m_filterControlRight;

		private System.Windows.Forms.FlowLayoutPanel m_panelButtonsRight;

		private DynTreeControl m_treeControlRight;

		/// <summary>
		/// Set when the pointer moves within the top 17 pixels of a tree and cleared on mouse up;
		/// while it is true, MouseMove starts no drag.
		/// </summary>
		private bool m_doNotDragDrop;

		/// <summary>
		/// Set only by the right tree's DragOver, cleared before a drag from the right tree and
		/// after each accepted drop; both drop handlers ignore a drop while it is false.
		/// </summary>
		private bool m_dragOver;

		private System.ComponentModel.IContainer components;

		public System.Windows.Forms.Label LabelLeft
		{
			get
			{
				return m_labelLeft;
			}
		}

		public DynTreeControl TreeControlLeft
		{
			get
			{
				return m_treeControlLeft;
			}
		}

		public System.Windows.Forms.Label LabelRight
		{
			get
			{
				return m_labelRight;
			}
		}

		public DynTreeControl TreeControlRight
		{
			get
			{
				return m_treeControlRight;
			}
		}

		public SplitContainer SplitContainer
		{
			get
			{
				return m_splitContainer;
			}
		}

		/// <summary>
		/// Both maps hold the same two TreeView objects: this one resolves the AdvTree a
		/// drop-target node belongs to, the next one resolves the sender of key and double-click
		/// events.
		/// </summary>
		private Dictionary<DevComponents.AdvTree.AdvTree, DynTreeControl> m_treeControlByTree = new Dictionary<DevComponents.AdvTree.AdvTree, DynTreeControl>();

		private Dictionary<DBTreeListView, DynTreeControl> m_dynTreeControlByDBTreeListView = new Dictionary<DBTreeListView, DynTreeControl>();

        /// <summary>
        /// With no subscriber attached, DoDragDropWork falls back to moving copies of the dragged
        /// nodes itself.
        /// </summary>
        public event DragDropHandleNodesDelegate dragDropHandleNodes;

        public event DragDropDoneDelegate dragDropDone;

        public event TreeKeyUpDelegate treeKeyUp;

        public event TreeMouseDoubleClickDelegate treeMouseDoubleClick;

        public event ButtonClickDelegate buttonClick;

		/// <summary>
		/// Builds all child controls in code; both parameter objects must be non-null because their
		/// Capabilities are read without checks.
		/// </summary>
		public DoubleTreeEditor(InitialParams paramsLeft, InitialParams paramsRight)
		{
			InitializeComponent();
			Size = new System.Drawing.Size(500, 600);

			m_splitContainer = new SplitContainer();
			((System.ComponentModel.ISupportInitialize)(m_splitContainer)).BeginInit();
			m_splitContainer.Panel1.SuspendLayout();
			m_splitContainer.Panel2.SuspendLayout();
			m_splitContainer.SuspendLayout();
			m_splitContainer.Dock = DockStyle.Fill;
			m_splitContainer.Location = new System.Drawing.Point(0, 0);
			m_splitContainer.Name = @"m_splitContainer";

			if (paramsLeft.Capabilities.HasFlag(ControlCapabilitiesEn.CreateLabel))
			{
				m_labelLeft = new System.Windows.Forms.Label();
				m_labelLeft.AutoSize = true;
				m_labelLeft.Location = new System.Drawing.Point(0, 0);
				m_labelLeft.Name = @"m_labelLeft";
				m_labelLeft.Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
			}

			if (paramsLeft.Capabilities.HasFlag(ControlCapabilitiesEn.CreateFilter))
			{
				m_filterControlLeft = new Britetec.VidosLite.ConfigManager.DBControls.FilterControl(false, false);
				m_filterControlLeft.BackColor = BackColor;
				m_filterControlLeft.ReflectionAutocompleteEnabled = true;
				m_filterControlLeft.Dock = DockStyle.Fill;
				m_filterControlLeft.SetReflectionAutocompleteParent(this);
			}

			if (paramsLeft.Capabilities.HasFlag(ControlCapabilitiesEn.CreateButtonBar))
			{
				m_panelButtonsLeft = CreateButtonPanel(TreeEn.Left, paramsLeft, m_panelButtonsLeft);
			}

			if (paramsRight.Capabilities.HasFlag(ControlCapabilitiesEn.CreateLabel))
			{
				m_labelRight = new System.Windows.Forms.Label();
				m_labelRight.AutoSize = true;
				m_labelRight.Location = new System.Drawing.Point(0, 0);
				m_labelRight.Name = @"m_labelRight";
				m_labelRight.Font = IxdalinStyle.GetFontContent(IxdalinStyle.Size.Standard).Font;
			}

			if (paramsRight.Capabilities.HasFlag(ControlCapabilitiesEn.CreateFilter))
			{
				m_filterControlRight = new Britetec.VidosLite.ConfigManager.DBControls.FilterControl(false, false);
				m_filterControlRight.BackColor = BackColor;
				m_filterControlRight.ReflectionAutocompleteEnabled = true;
				m_filterControlRight.Dock = DockStyle.Fill;
				m_filterControlRight.SetReflectionAutocompleteParent(this);
			}

			if (paramsRight.Capabilities.HasFlag(ControlCapabilitiesEn.CreateButtonBar))
			{
				m_panelButtonsRight = CreateButtonPanel(TreeEn.Right, paramsRight, m_panelButtonsRight);
			}

			// Each tree uses shared handlers where both sides behave alike and side-specific ones
			// for drag over, drop and starting a drag.
			m_treeControlLeft = new DynTreeControl();
			m_treeControlLeft.Dock = DockStyle.Fill;
			m_treeControlLeft.Location = new System.Drawing.Point(0, 0);
			m_treeControlLeft.Name = @"TreeControlLeft";
			m_treeControlLeft.TabIndex = 0;
			m_treeControlLeft.TreeView.DragEnter += TreeView_DragEnter;
			m_treeControlLeft.TreeView.DragOver += TreeViewLeft_DragOver;
			m_treeControlLeft.TreeView.DragDrop += TreeViewLeft_DragDrop;

			m_treeControlLeft.TreeView.MouseMove += TreeViewLeft_MouseMove;
			m_treeControlLeft.TreeView.MouseUp += TreeView_MouseUp;
			m_treeControlLeft.TreeView.KeyUp += TreeView_KeyUp;
			m_treeControlLeft.TreeView.MouseDoubleClick += TreeView_MouseDoubleClick;
			m_treeControlByTree.Add(m_treeControlLeft.TreeView, m_treeControlLeft);
			m_dynTreeControlByDBTreeListView.Add(m_treeControlLeft.TreeView, m_treeControlLeft);
			if (m_filterControlLeft != null)
			{
				// Text typed into the filter is passed straight to the tree's own Filter method;
				// without a filter control the tree is never filtered this way.
				m_filterControlLeft.textChangedEvent += m_treeControlLeft.TreeView.Filter;
			}

			m_tableLayoutPanelLeft = new System.Windows.Forms.TableLayoutPanel();
			m_tableLayoutPanelLeft.SuspendLayout();
			m_tableLayoutPanelLeft.AutoSize = true;
			m_tableLayoutPanelLeft.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_tableLayoutPanelLeft.ColumnCount = 1;
			m_tableLayoutPanelLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			m_tableLayoutPanelLeft.Dock = DockStyle.Fill;
			m_tableLayoutPanelLeft.Location = new System.Drawing.Point(0, 0);
			m_tableLayoutPanelLeft.Name = @"m_tableLayoutPanelLeft";
			m_tableLayoutPanelLeft.RowCount = 3;

			// Rows fill top-down as label, filter, button bar, then tree; rowIx counts the rows
			// used so the tree lands directly below them.
			int rowIx = 0;
			if (m_labelLeft != null)
			{
				m_tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle());
				m_tableLayoutPanelLeft.Controls.Add(m_labelLeft, 0, rowIx++);
			}
			else if (m_labelRight != null)
			{
				// Only the right side has a label, so an empty row as tall as that label plus its
				// top and bottom margins keeps both trees level; for example a 13-pixel label with
				// 3-pixel margins gives a 19-pixel row.
				m_tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, m_labelRight.Height + m_labelRight.Margin.Top + m_labelRight.Margin.Bottom));
				++rowIx;
			}

			if (m_filterControlLeft != null)
			{
				m_tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle());
				m_tableLayoutPanelLeft.Controls.Add(m_filterControlLeft, 0, rowIx++);
			}
			else if (m_filterControlRight != null)
			{
				m_tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, m_filterControlRight.Height + m_filterControlRight.Margin.Top + m_filterControlRight.Margin.Bottom));
				++rowIx;
			}

			if (m_panelButtonsLeft != null)
			{
				m_tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle());
				m_tableLayoutPanelLeft.Controls.Add(m_panelButtonsLeft, 0, rowIx++);
			}
			else if (m_panelButtonsRight != null)
			{
				m_tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, m_panelButtonsRight.Height + m_panelButtonsRight.Margin.Top + m_panelButtonsRight.Margin.Bottom));
				++rowIx;
			}

			// The tree row takes all remaining height, while the rows above size to their content
			// or their fixed height.
			m_tableLayoutPanelLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			m_tableLayoutPanelLeft.Controls.Add(m_treeControlLeft, 0, rowIx);

			// Applies the row and control changes collected since SuspendLayout in a single layout
			// pass.
			m_tableLayoutPanelLeft.ResumeLayout(false);
			m_tableLayoutPanelLeft.PerformLayout();

			m_treeControlRight = new DynTreeControl();
			m_treeControlRight.Dock = DockStyle.Fill;
			m_treeControlRight.Location = new System.Drawing.Point(0, 0);
			m_treeControlRight.Name = @"TreeControlRight";
			m_treeControlRight.TabIndex = 1;
			m_treeControlRight.TreeView.DragEnter += TreeView_DragEnter;
			m_treeControlRight.TreeView.DragOver += TreeViewRight_DragOver;
			m_treeControlRight.TreeView.DragDrop += TreeViewRight_DragDrop;

			m_treeControlRight.TreeView.MouseMove += TreeViewRight_MouseMove;
			m_treeControlRight.TreeView.MouseUp += TreeView_MouseUp;
			m_treeControlRight.TreeView.KeyUp += TreeView_KeyUp;
			m_treeControlRight.TreeView.MouseDoubleClick += TreeView_MouseDoubleClick;
			m_treeControlByTree.Add(m_treeControlRight.TreeView, m_treeControlRight);
			m_dynTreeControlByDBTreeListView.Add(m_treeControlRight.TreeView, m_treeControlRight);
			if (m_filterControlRight != null)
			{
				m_filterControlRight.textChangedEvent += m_treeControlRight.TreeView.Filter;
			}

			m_tableLayoutPanelRight = new System.Windows.Forms.TableLayoutPanel();
			m_tableLayoutPanelRight.SuspendLayout();
			m_tableLayoutPanelRight.AutoSize = false;
			m_tableLayoutPanelRight.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_tableLayoutPanelRight.ColumnCount = 1;
			m_tableLayoutPanelRight.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			m_tableLayoutPanelRight.Dock = DockStyle.Fill;
			m_tableLayoutPanelRight.Location = new System.Drawing.Point(0, 0);
			m_tableLayoutPanelRight.Name = @"m_tableLayoutPanelRight";
			m_tableLayoutPanelRight.RowCount = 3;

			// Mirrors the left side: each optional control missing here but present on the left
			// gets an empty absolute row of that control's height plus margins.
			int rowIy = 0;
			if (m_labelRight != null)
			{
				m_tableLayoutPanelRight.Controls.Add(m_labelRight, 0, rowIy);
				m_tableLayoutPanelRight.RowStyles.Add(new System.Windows.Forms.RowStyle());
				rowIy++;
			}
			else if (m_labelLeft != null)
			{
				m_tableLayoutPanelRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, m_labelLeft.Height + m_labelLeft.Margin.Top + m_labelLeft.Margin.Bottom));
				++rowIy;
			}

			if (m_filterControlRight != null)
			{
				m_tableLayoutPanelRight.RowStyles.Add(new System.Windows.Forms.RowStyle());
				m_tableLayoutPanelRight.Controls.Add(m_filterControlRight, 0, rowIy++);
			}
			else if (m_filterControlLeft != null)
			{
				m_tableLayoutPanelRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, m_filterControlLeft.Height + m_filterControlLeft.Margin.Top + m_filterControlLeft.Margin.Bottom));
				++rowIy;
			}

			if (m_panelButtonsRight != null)
			{
				m_tableLayoutPanelRight.RowStyles.Add(new System.Windows.Forms.RowStyle());
				m_tableLayoutPanelRight.Controls.Add(m_panelButtonsRight, 0, rowIy++);
			}
			else if (m_panelButtonsLeft != null)
			{
				m_tableLayoutPanelRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, m_panelButtonsLeft.Height + m_panelButtonsLeft.Margin.Top + m_panelButtonsLeft.Margin.Bottom));
				++rowIy;
			}

			m_tableLayoutPanelRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			m_tableLayoutPanelRight.Controls.Add(m_treeControlRight, 0, rowIy);

			m_tableLayoutPanelRight.ResumeLayout(false);
			m_tableLayoutPanelRight.PerformLayout();

			m_splitContainer.Panel1.Controls.Add(m_tableLayoutPanelLeft);
			m_splitContainer.Panel2.Controls.Add(m_tableLayoutPanelRight);
			// Starting divider position in pixels from the left edge, within the 500-pixel width
			// set above.
			m_splitContainer.SplitterDistance = 273;
			m_splitContainer.TabIndex = 0;

			
			Controls.Add(m_splitContainer);

			// Layout is resumed only after the split container has been added to this control, so
			// its first pass runs with the final parent size.
			m_splitContainer.Panel1.ResumeLayout(false);
			m_splitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(m_splitContainer)).EndInit();
			m_splitContainer.ResumeLayout(false);
		}

		/// <summary>
		/// x and y are screen coordinates and are converted to tree client coordinates first; only
		/// Y is used, so any X across the tree's width picks the row at that height.
		/// </summary>
		private DevComponents.AdvTree.Node GetTreeViewNodeAt(DevComponents.AdvTree.AdvTree tree, int x, int y)
		{
			DevComponents.AdvTree.Node node = tree.GetNodeAt(tree.PointToClient(new System.Drawing.Point(x, y)).Y);

			if (node == null)
			{
				return null;
			}

			return node;
		}


		/// <summary>
		/// Returns null for any AdvTree other than the two created in the constructor.
		/// </summary>
		private DynTreeControl GetTreeControl(DevComponents.AdvTree.AdvTree tree)
		{
			DynTreeControl dynTreeControl = null;
			if (m_treeControlByTree.TryGetValue(tree, out dynTreeControl))
			{
				return dynTreeControl;
			}

			return null;
		}

		/// <summary>
		/// Any value other than Left maps to the right tree.
		/// </summary>
		private DynTreeControl GetTreeControl(TreeEn tree)
		{
			switch (tree)
			{
				case TreeEn.Left:
					return m_treeControlLeft;

				default:
					return m_treeControlRight;
			}
		}

		/// <summary>
		/// Makes a detached copy with name, ID and its own copy of the column texts. The parent is
		/// null and the children are copied the same way.
		/// </summary>
		private CNode CreateNode(CNode nodeSrc)
		{
			CNode node = new CNode(nodeSrc.Name, nodeSrc.ID, null);
			if (nodeSrc.ColText != null)
			{
				node.ColText = new SortedList<int, string>(nodeSrc.ColText);
			}
			foreach (CNode child in nodeSrc.ChildNodes)
			{
				node.AddChild(CreateNode(child));
			}

			return node;
		}

		/// <summary>
		/// Builds a left-to-right row of 32x32 picture-box buttons for one side, with a minimum
		/// size of 100x32 and growing with its content. Each button's Tag records the side and its
		/// Name the tooltip text; OnButtonClick uses both to raise buttonClick.
		/// </summary>
		private System.Windows.Forms.FlowLayoutPanel CreateButtonPanel(TreeEn tree, InitialParams _params, System.Windows.Forms.FlowLayoutPanel panelButtons)
		{
			panelButtons = new System.Windows.Forms.FlowLayoutPanel();

			panelButtons.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
			panelButtons.Name = @"m_panelButtons" + tree;
			panelButtons.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
			panelButtons.Size = new System.Drawing.Size(100, 32);
			panelButtons.MinimumSize = new System.Drawing.Size(100, 32);
			panelButtons.Padding = panelButtons.Margin = new System.Windows.Forms.Padding(0);
			panelButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			panelButtons.AutoSize = true;
			panelButtons.Anchor = System.Windows.Forms.AnchorStyles.Left;

			// Buttons
			if (_params.Buttons != null)
			{
				foreach (DlgButton dlgButton in _params.Buttons)
				{
					System.Windows.Forms.PictureBox pictureBox = new System.Windows.Forms.PictureBox();

					pictureBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
					pictureBox.Cursor = HdpiCursor.SystemHandCursor;
					pictureBox.Name = dlgButton.TooltipText;
					pictureBox.Size = new System.Drawing.Size(32, 32);
					pictureBox.TabIndex = 0;
					pictureBox.TabStop = false;
					pictureBox.Visible = true;
					pictureBox.Image = dlgButton.Image;


					// ToolTip
					if (!string.IsNullOrEmpty(dlgButton.TooltipText))
					{
						// A tooltip is attached only for non-empty text; a button without text
						// also gets an empty Name, and that empty string is what buttonClick
						// receives.
						System.Windows.Forms.ToolTip toolTip = new System.Windows.Forms.ToolTip();
						toolTip.SetToolTip(pictureBox, dlgButton.TooltipText);
					}
					pictureBox.Tag = tree;
					pictureBox.Click += this.OnButtonClick;

					panelButtons.Controls.Add(pictureBox);
				}
			}

			return panelButtons;
		}

		/// <summary>
		/// Moves the dragged nodes into the destination tree relative to nodeDest, where a null
		/// nodeDest means the drop was not on a node. First it decides between adding under a
		/// parent and inserting at a top-level position, then applies either the subscriber's
		/// results or the built-in move.
		/// </summary>
		private void DoDragDropWork(TreeEn treeSource, TreeEn treeDestination, List<DevComponents.AdvTree.Node> nodesSource, DevComponents.AdvTree.Node nodeDest)
		{
			// -1 means add under destinationNode; a non-negative value means insert among the
			// tree's top-level nodes at that index.
			int insertAfterIx = -1;
			CNode nodeDestParent = null;
			if (nodeDest != null)
			{
				// The CNode under the cursor, stamped with its current view Index; the subscriber
				// receives it as DestinationNode.
				nodeDestParent = (CNode)nodeDest.Tag;
				nodeDestParent.Index = nodeDest.Index;
			}

			CNode destinationNode = null;
			DynTreeControl treeDest = GetTreeControl(treeDestination);
			DynTreeControl treeSrc = GetTreeControl(treeSource);

			if (nodeDest != null)
			{
				// A tree flagged NoDropToOwnTree rejects drops coming from itself; this early
				// return also skips dragDropDone.
				if (GetTreeControl(nodeDest.TreeControl).NoDropToOwnTree && (treeSource == treeDestination))
				{
					return;
				}

				if (GetTreeControl(nodeDest.TreeControl).NoDropToChildNodes)
				{
					// With NoDropToChildNodes the nodes go after the target instead of under it.
					// Example: a drop on index 2 among 5 top-level nodes gives insertAfterIx 3; a
					// drop on the last node, index 4, leaves -1, so AddNode is called with a null
					// parent.
					if (nodeDest.Index + 1 < GetTreeControl(nodeDest.TreeControl).TreeView.Nodes.Count)
					{
						insertAfterIx = nodeDest.Index + 1;
					}
				}
				else
				{
					// Otherwise the node under the cursor becomes the parent of the dropped nodes.
					destinationNode = (CNode)nodeDest.Tag;
				}
			}


			if (dragDropHandleNodes != null)
			{
				List<CNode> nodesSrc = new List<CNode>();
				foreach (DevComponents.AdvTree.Node node in nodesSource)
				{
					// Each source CNode gets its current view Index before it goes to the
					// subscriber.
					CNode nodeSrc = (CNode)node.Tag;
					nodeSrc.Index = node.Index;
					nodesSrc.Add(nodeSrc);
				}

				List<DragDropHandleNodesResult> resultList = dragDropHandleNodes(new DragDropHandleNodesEventArgs(this, treeSrc, nodesSrc, treeDest, nodeDestParent));
				foreach (DragDropHandleNodesResult res in resultList)
				{
					if ((res != null) && (res.Result == DragDropHandleNodesResult.ResultEn.Ok))
					{
						if (!string.IsNullOrEmpty(res.NewDestinationNodeParentID))
						{
							// Because destinationNode is reassigned here, the new parent also
							// applies to every later result in this loop.
							destinationNode = treeDest.GetNode(res.NewDestinationNodeParentID);
						}

						// Source node
						if ((res.NewSourceNode != null) && (res.ReplaceSourceNode != null))
						{
							treeSrc.ReplaceNode(res.ReplaceSourceNode, res.NewSourceNode);
						}
						else if (res.RemoveSourceNode)
						{
							// Removal keeps the CNode model and the view in step: detach from the
							// parent's ChildNodes list first, then remove the node from the source
							// tree by ID.
							if (res.SourceNode.ParentNode != null)
							{
								res.SourceNode.ParentNode.ChildNodes.Remove(res.SourceNode);
							}
							treeSrc.RemoveNode(res.SourceNode.ID);
						}

						// Destination node
						if (res.NewDestinationNode != null)
						{
							if (res.ReplaceDestinationNode != null)
							{
								treeDest.ReplaceNode(res.ReplaceDestinationNode, res.NewDestinationNode);
							}
							else if (insertAfterIx < 0)
							{
								// The node is added to the view and, when there is a parent,
								// linked into that parent's ChildNodes as well, so model and view
								// agree.
								treeDest.AddNode(destinationNode, res.NewDestinationNode);
								
								if (destinationNode != null)
								{
									destinationNode.AddChild(res.NewDestinationNode);
								}
							}
							else
							{
								treeDest.InsertNode(insertAfterIx, res.NewDestinationNode);
							}
						}
					}
				}
			}
			else
			{
				foreach (DevComponents.AdvTree.Node node in nodesSource)
				{
					CNode nodeSrc = (CNode)node.Tag;
					// The copy is made before the source is removed, so it still holds the full
					// subtree and column texts.
					CNode node2 = CreateNode(nodeSrc);

					if (nodeSrc.ParentNode != null)
					{
						nodeSrc.ParentNode.ChildNodes.Remove(nodeSrc);
					}
	
					treeSrc.RemoveNode(nodeSrc.ID);

					if (node2 != null)
					{
						if (insertAfterIx < 0)
						{
							treeDest.AddNode(destinationNode, node2);
							if (destinationNode != null)
							{
								destinationNode.AddChild(node2);
							}
						}
						else
						{
							treeDest.InsertNode(insertAfterIx, node2);
						}
					}
				}
			}
			// Raised after both paths, including when the subscriber returned only Ignore results.
			dragDropDone?.Invoke(this);
		}

		/// <summary>
		/// Accepts only drags whose data is a TreeEn, as placed by DoDragDrop in the MouseMove
		/// handlers; any other data keeps no effect, so no drop is shown.
		/// </summary>
		private void TreeView_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(TreeEn).ToString()))
			{
				e.Effect = DragDropEffects.Move;
			}
		}

		/// <summary>
		/// Unlike the right tree's DragOver, this handler does not set m_dragOver.
		/// </summary>
		private void TreeViewLeft_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			m_treeControlLeft.TreeView.SetDragOverHoverStyle(e);
			if (e.Data.GetDataPresent(typeof(TreeEn).ToString()))
			{
				e.Effect = DragDropEffects.Move;
			}
		}

		private void TreeViewLeft_DragDrop(object sender, DragEventArgs e)
		{
			m_treeControlLeft.TreeView.SetDragDropHoverStyle();
			m_treeControlRight.TreeView.SetDragDropHoverStyle();

			// Hack: m_dragOver is now true when leaveting right tree and m_dragOver reset to default = false when entering 
			//       unmanaged directory section in windows explorer. Continue only if m_dragOver == true.
			if ((!e.Data.GetDataPresent(typeof(TreeEn).ToString())) || (!m_dragOver))
			{
				return;
			}

			m_dragOver = false;

			// The payload names the source tree, and that tree's current selection is what gets
			// moved.
			TreeEn tree = (TreeEn)e.Data.GetData(typeof(TreeEn).ToString());

			DevComponents.AdvTree.NodeCollection nodesSource = null;
			if (tree == TreeEn.Left)
			{
				nodesSource = m_treeControlLeft.TreeView.SelectedNodes;
			}
			else if (tree == TreeEn.Right)
			{
				nodesSource = m_treeControlRight.TreeView.SelectedNodes;
			}

			// Node under the drop point in the left tree, or null on empty space.
			DevComponents.AdvTree.Node node = GetTreeViewNodeAt(m_treeControlLeft.TreeView, e.X, e.Y);

			List<DevComponents.AdvTree.Node> nodes = new List<DevComponents.AdvTree.Node>();
			// The drop target itself is left out so a node is never moved onto itself; unlike the
			// right-tree drop, the selection order is kept without sorting.
			foreach (DevComponents.AdvTree.Node nodeSrc in nodesSource)
			{
				if ((nodeSrc == null) || (node == null) || (nodeSrc != node))
				{
					nodes.Add(nodeSrc);
				}
			}

			// The destination is always the left tree here, whichever tree the drag started from.
			DoDragDropWork((TreeEn)e.Data.GetData(typeof(TreeEn).ToString()), TreeEn.Left, nodes, node);
		}

		/// <summary>
		/// Starts a drag from the left tree when the left button is held and something is selected;
		/// DoDragDrop blocks until the drag ends, and the drop handlers do the work.
		/// </summary>
		private void TreeViewLeft_MouseMove(object sender, MouseEventArgs e)
		{
			// HACK To prevent dragDrop when cursor is moved from clipping divider to tree list view
			//      Needed because dragDrop should be aborted when right clipping edge is reached
			//      when a drag drop operation is running.
			if (e.Y < 17)
			{
				// Stays set until TreeView_MouseUp, so the rest of this button press cannot start
				// a drag.
				m_doNotDragDrop = true;
			}
			if (m_doNotDragDrop)
			{
				return;
			}

			if (e.Button == MouseButtons.Left)
			{
				if (m_treeControlLeft.TreeView.SelectedNodes.Count > 0)
				{
					// m_dragOver is not cleared here, unlike when a drag starts from the right
					// tree.
					DoDragDrop(TreeEn.Left, DragDropEffects.Move);
				}
			}
		}

		private void TreeViewRight_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			m_treeControlRight.TreeView.SetDragOverHoverStyle(e);
			if (e.Data.GetDataPresent(typeof(TreeEn).ToString()))
			{
				e.Effect = DragDropEffects.Move;
				m_dragOver = true;
			}
		}

		/// <summary>
		/// Same as the left-tree drop, but with the right tree as destination and the dragged nodes
		/// sorted by Index.
		/// </summary>
		private void TreeViewRight_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			m_treeControlRight.TreeView.SetDragDropHoverStyle();
			m_treeControlLeft.TreeView.SetDragDropHoverStyle();
			if ((!e.Data.GetDataPresent(typeof(TreeEn).ToString())) || (!m_dragOver))
			{
				return;
			}

			m_dragOver = false;

			TreeEn tree = (TreeEn)e.Data.GetData(typeof(TreeEn).ToString());

			DevComponents.AdvTree.NodeCollection nodesSource = null;
			if (tree == TreeEn.Left)
			{
				nodesSource = m_treeControlLeft.TreeView.SelectedNodes;
			}
			else if (tree == TreeEn.Right)
			{
				nodesSource = m_treeControlRight.TreeView.SelectedNodes;
			}

			// Node under the drop point in the right tree, or null on empty space.
			DevComponents.AdvTree.Node node = GetTreeViewNodeAt(m_treeControlRight.TreeView, e.X, e.Y);

			List<DevComponents.AdvTree.Node> slist = new List<DevComponents.AdvTree.Node>();
			foreach (DevComponents.AdvTree.Node nodeSrc in nodesSource)
			{
				if ((nodeSrc == null) || (node == null) || (nodeSrc != node))
				{
					// Nodes with the same Index are all kept; the sort below keeps their selection order.
					slist.Add(nodeSrc);
				}
			}

			List<DevComponents.AdvTree.Node> nodes = new List<DevComponents.AdvTree.Node>();
			// Sorting by view Index moves the nodes in tree order rather than the order they were
			// selected.
			foreach (DevComponents.AdvTree.Node kv in slist.OrderBy(n => n.Index))
			{
				nodes.Add(kv);
			}

			DoDragDropWork((TreeEn)e.Data.GetData(typeof(TreeEn).ToString()), TreeEn.Right, nodes, node);
		}

		/// <summary>
		/// Starts a drag from the right tree under the same conditions as the left tree's
		/// MouseMove.
		/// </summary>
		private void TreeViewRight_MouseMove(object sender, MouseEventArgs e)
		{
			// HACK To prevent dragDrop when cursor is moved from clipping divider to tree list view
			//      Needed because dragDrop should be aborted when right clipping edge is reached
			//      when a drag drop operation is running.
			if (e.Y < 17)
			{
				m_doNotDragDrop = true;
			}
			if (m_doNotDragDrop)
			{
				return;
			}

			if (e.Button == MouseButtons.Left)
			{
				if (m_treeControlRight.TreeView.SelectedNodes.Count > 0)
				{
					// Cleared so that a drop counts only after the pointer has passed over the
					// right tree during this drag.
					m_dragOver = false;
					DoDragDrop(TreeEn.Right, DragDropEffects.Move);
				}
			}
		}

		/// <summary>
		/// Shared by both trees: releasing the button allows dragging again.
		/// </summary>
		private void TreeView_MouseUp(object sender, MouseEventArgs e)
		{
			m_doNotDragDrop = false;
		}

		/// <summary>
		/// Forwards key releases only from the two registered tree views, passing along which
		/// DynTreeControl raised them.
		/// </summary>
		private void TreeView_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (sender is DBTreeListView)
			{
				DynTreeControl tree;
				if (!m_dynTreeControlByDBTreeListView.TryGetValue((DBTreeListView)sender, out tree))
				{
					return;
				}

				treeKeyUp?.Invoke(this, tree, e);
			}
		}

		/// <summary>
		/// Forwards double-clicks from the two registered tree views, passing along which
		/// DynTreeControl was clicked.
		/// </summary>
		private void TreeView_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (sender is DBTreeListView)
			{
				DynTreeControl tree;
				if (!m_dynTreeControlByDBTreeListView.TryGetValue((DBTreeListView)sender, out tree))
				{
					return;
				}

				treeMouseDoubleClick?.Invoke(this, tree, e);
			}
		}

		/// <summary>
		/// The sender's Tag holds the TreeEn set in CreateButtonPanel and its Name the tooltip
		/// text, which becomes buttonID.
		/// </summary>
		private void OnButtonClick(object sender, EventArgs e)
		{
			if (sender is System.Windows.Forms.PictureBox)
			{
				System.Windows.Forms.PictureBox senderPictureBox = (System.Windows.Forms.PictureBox)sender;

				Britetec.VidosLite.ConfigManager.DynLayout.DynTreeControl tree = null;
				switch ((TreeEn)senderPictureBox.Tag)
				{
					case TreeEn.Left:
						tree = m_treeControlLeft;
						break;

					case TreeEn.Right:
						tree = m_treeControlRight;
						break;
                }

				buttonClick?.Invoke(this, tree, senderPictureBox.Name);
            }
		}
		
		/// <summary>
		/// Example result: "Tree left: A. Tree right: B.", with a single space between the two
		/// parts.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (m_treeControlLeft != null)
			{
				sb.AppendFormat(@"Tree left: {0}.", m_treeControlLeft.GuiValue);
			}

			if (m_treeControlRight != null)
			{
				if (sb.Length > 0)
				{
					sb.Append(' ');
				}

				sb.AppendFormat(@"Tree right: {0}.", m_treeControlRight.GuiValue);
			}

			return sb.ToString();
		}
		/// <summary>
		/// Releases the components container created in InitializeComponent; the base call disposes
		/// the child controls added to Controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Called first in the constructor; creates the components container that Dispose releases
		/// and sets font-based scaling.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
	}
}
