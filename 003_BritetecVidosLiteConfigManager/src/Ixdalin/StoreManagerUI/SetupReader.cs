/*
 * Base for readers that carry out storage setup. It holds the requested LUN count or size and the
 * output window, and reports results as ISCSI_Setup data. It also gives subclasses callbacks that
 * write log lines, step status and per-step progress bars into the window's step tree. Stop only
 * raises a cancel flag, which subclasses may check.
 */
using System;

using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VRMC_Files.StorageConfiguration;
using System.Windows.Forms;

namespace Ixdalin.StoreManagerUI
{
	public abstract class SetupReader : BaseReader
	{
		protected int m_lunCountOrSize;
		protected StorageResourceBaseConfigOutput m_outputWindow;
		protected bool m_setupCanceled = false;

		public SetupReader(int lunCountOrSize, StorageResourceBaseConfigOutput outputWindow, RequestTypes requestType, StorageValidation validator)
			: base(requestType, validator)
		{
			m_lunCountOrSize = lunCountOrSize;
			m_outputWindow = outputWindow;
		}

		public void ChangeData(IscsiStorageLogicalDrive storage)
		{
			base.ChangeData(ValueType.ISCSI_Setup, storage);
		}

		public override void Stop()
		{
			m_setupCanceled = true;
		}

		protected void displayDetails(string line)
		{
			if (m_outputWindow != null)
			{
				m_outputWindow.AddOutput(line);
			}
		}
		protected void displayStepStatus(int wStep, StorageResourceBaseConfigOutput.Status Status)
		{
			if (m_outputWindow != null)
			{
				m_outputWindow.SetProgressInfo(wStep, (int)Status);
			}
		}

		delegate void DisplayStepProgressDelegate(Britetec.Forms.TreeNode node, int percentage);
		/// <summary>
		/// On first use for a step, creates a three-slot Controls array and puts a progress bar in
		/// slot 2. The value is then set directly, or through BeginInvoke on the bar when the
		/// caller is off its UI thread.
		/// </summary>
		protected void displayStepProgress(int step, int percentage)
		{
			Britetec.Forms.TreeNode node = m_outputWindow.getTreeNode(step);
			if (node.Controls == null)
			{
				node.Controls = new Control[3];
			}
			if (!(node.Controls[2] is ProgressBar))
			{
				ProgressBar pb = new ProgressBar();
				pb.Minimum = 0;
				pb.Maximum = 100;
				pb.Step = 1;
				pb.Location = new System.Drawing.Point(0, 0);
				pb.Height = m_outputWindow.m_treeViewSteps.View.LineHeight;
				// The bar spans from the third column tab to the tree's right edge, less 4 pixels.
				pb.Width = m_outputWindow.m_treeViewSteps.Width - m_outputWindow.m_treeViewSteps.View.ColumnTabs[2] - 4;
				pb.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
				node.Controls[2] = pb;
			}
			if ((node.Controls[2] as ProgressBar).InvokeRequired)
			{
				node.Controls[2].BeginInvoke(new DisplayStepProgressDelegate(displayStepProgressSync), new object[] { node, percentage });
			}
			else
			{
				displayStepProgressSync(node, percentage);
			}
		}
		delegate void refreshTreeViewDelegate(Britetec.Forms.TreeView treeView);
		private void refreshTreeViewSync(Britetec.Forms.TreeView treeView)
		{
			treeView.Refresh();
		}
		private void displayStepProgressSync(Britetec.Forms.TreeNode node, int percentage)
		{
			// Does nothing if the tree is gone, its handle is not yet created, or the bar was
			// already removed.
			if (node == null || node.TreeView == null || !node.TreeView.IsHandleCreated || !(node.Controls[2] is ProgressBar))
			{
				return;
			}
			// Values outside 0..100 are ignored. At 100 the bar is detached and its slot cleared,
			// so the next call for that step creates a new bar.
			if (percentage >= 0 && percentage <= 100)
			{
				(node.Controls[2] as ProgressBar).Value = percentage;
				if (percentage == 100)
				{
					node.Controls[2].Parent = null;
					node.Controls[2] = null;
				}
				if (node.TreeView.InvokeRequired)
				{
					node.TreeView.BeginInvoke(new refreshTreeViewDelegate(refreshTreeViewSync), new object[] { node.TreeView });
				}
				else
				{
					refreshTreeViewSync(node.TreeView);
				}
			}
		}
	}
}
