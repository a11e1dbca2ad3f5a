using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DBControls;
#if DEVICES_IN_BUILD
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
#endif
using DevComponents.AdvTree;
using Xunit;

namespace ConfigManager.Tests
{
    /// <summary>
    /// The device tree (DBTreeListView over the AdvTree stand-in) filled with nodes, shown under
    /// Xvfb, selected and sorted as the user and the program do it.
    /// </summary>
    public class DevComponentsTreeTests
    {
        /// <summary>
        /// Gives the test the mouse of a user.
        /// </summary>
        private class UserTree : DBTreeListView
        {
            public UserTree() : base(false)
            {
            }

            public void Press(Point p)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
            }

            /// <summary>
            /// Client point in the middle of the node's first cell.
            /// </summary>
            public Point RowPoint(Node node)
            {
                Rectangle b = node.Bounds;
                return new Point(Columns[0].Bounds.X + 40, Columns[0].Bounds.Height + AutoScrollPosition.Y + b.Y + b.Height / 2);
            }

            public Point HeaderPoint(int column)
            {
                Rectangle b = Columns[column].Bounds;
                return new Point(b.X + b.Width / 2, b.Height / 2);
            }
        }

        private static void OnUiThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        private static void Pump(int milliseconds, Func<bool> done = null)
        {
            var watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            while (watch.ElapsedMilliseconds < milliseconds && !(done?.Invoke() ?? false));
        }

        private static string Order(UserTree tree)
        {
            return string.Join(",", tree.Nodes.Cast<DBTreeListViewNode>().Select(n => n.Text));
        }

        [Fact]
        public void FilledDeviceTreeDrawsSelectsAndSortsItsRows()
        {
            OnUiThread(() =>
            {
                using (var form = new Form { Width = 420, Height = 300 })
                {
                    var tree = new UserTree { Dock = DockStyle.Fill, MultiSelect = true, MultiSelectRule = eMultiSelectRule.AnyNode };
                    form.Controls.Add(tree);
                    tree.AddColumnHead("Name", 150, true);
                    tree.AddColumnHead("Address", 120, false);
                    var gamma = tree.AddNode(null, new DBTreeListViewNode("gamma", "g"));
                    var alpha = tree.AddNode(null, new DBTreeListViewNode("alpha", "a"));
                    var beta = tree.AddNode(null, new DBTreeListViewNode("beta", "b"));
                    alpha.GetCellInfo(1).Text = "10.0.0.4";
                    form.Show();
                    tree.Refresh();
                    Pump(100);

                    // The node's second cell reaches the tree when the row is painted.
                    Assert.True(alpha.Cells.Count > 1);
                    Assert.Equal("10.0.0.4", alpha.Cells[1].Text);

                    // A click selects the row under the mouse alone; the program adds more.
                    tree.Press(tree.RowPoint(beta));
                    Assert.Same(beta, tree.SelectedNode);
                    gamma.Selected = true;
                    Assert.Equal(2, tree.SelectedNodes.Count);
                    tree.Press(tree.RowPoint(alpha));
                    Assert.Equal(new Node[] { alpha }, tree.SelectedNodes.Cast<Node>().ToArray());

                    // A hidden row cannot be selected.
                    beta.Visible = false;
                    tree.SelectedNode = beta;
                    Assert.False(beta.Selected);
                    beta.Visible = true;

                    // A header click sorts by that column once no double click follows; a second
                    // click reverses the order.
                    tree.Press(tree.HeaderPoint(0));
                    // The header's 300 ms timer runs on the thread pool, so under load it comes late.
                    Pump(5000, () => tree.Columns[0].SortDirection == eSortDirection.Ascending);
                    Assert.Equal("alpha,beta,gamma", Order(tree));
                    Assert.Equal(eSortDirection.Ascending, tree.Columns[0].SortDirection);
                    tree.Press(tree.HeaderPoint(0));
                    Pump(5000, () => tree.Columns[0].SortDirection == eSortDirection.Descending);
                    Assert.Equal("gamma,beta,alpha", Order(tree));

                    // The program re-sorts in the direction kept on the header.
                    tree.AddNode(null, new DBTreeListViewNode("delta", "d"));
                    tree.SortNodes(tree.Nodes, true);
                    Assert.Equal("gamma,delta,beta,alpha", Order(tree));
                    Assert.Same(alpha, tree.SelectedNode);
                }
            });
        }

        [Fact]
        public void TheSelectionColourIsDrawnOnTheSelectedRowOnly()
        {
            OnUiThread(() =>
            {
                using (var form = new Form { Width = 420, Height = 300 })
                {
                    var tree = new UserTree { Dock = DockStyle.Fill };
                    form.Controls.Add(tree);
                    tree.AddColumnHead("Name", 150, true);
                    var first = tree.AddNode(null, new DBTreeListViewNode("FakeCam", "f"));
                    var second = tree.AddNode(null, new DBTreeListViewNode("SecondCam", "s"));
                    form.Show();
                    Pump(100);
                    tree.Press(tree.RowPoint(second));
                    Pump(100);

                    using (var bitmap = new Bitmap(tree.Width, tree.Height))
                    {
                        tree.DrawToBitmap(bitmap, new Rectangle(Point.Empty, tree.Size));
                        Color blue = tree.Columns[0].CellsBackColor;
                        // Right of the text, inside the first column.
                        Color At(Node node) => bitmap.GetPixel(tree.Columns[0].Bounds.Right - 5, tree.RowPoint(node).Y);
                        Assert.Equal(blue.ToArgb(), At(second).ToArgb());
                        Assert.NotEqual(blue.ToArgb(), At(first).ToArgb());
                    }
                }
            });
        }

        [Fact]
        public void TheFilterBoxTypesForwardAndNarrowsTheTree()
        {
            OnUiThread(() =>
            {
                using (var form = new Form { Width = 420, Height = 300 })
                {
                    var filter = new FilterControl { Dock = DockStyle.Top };
                    var tree = new UserTree { Dock = DockStyle.Fill };
                    form.Controls.Add(tree);
                    form.Controls.Add(filter);
                    tree.AddColumnHead("Name", 150, true);
                    var first = tree.AddNode(null, new DBTreeListViewNode("FirstCam", "f"));
                    var second = tree.AddNode(null, new DBTreeListViewNode("SecondCam", "s"));
                    filter.textChangedEvent += tree.Filter;
                    form.Show();
                    Pump(100);

                    // Each key goes in at the caret, as typing does; the filter runs on every change.
                    var box = filter.Controls.OfType<FilterCombobox>().Single();
                    box.Focus();
                    foreach (char c in "Second")
                    {
                        box.SelectedText = c.ToString();
                        Pump(20);
                    }
                    Assert.Equal("Second", filter.Value);
                    Assert.True(second.Visible);
                    Assert.False(first.Visible);
                }
            });
        }

        [Fact]
        public void TheFilterBoxKeepsTheFocusWhenATypedLetterFiltersOutTheSelectedDevice()
        {
            OnUiThread(() =>
            {
                using (var form = new Form { Width = 420, Height = 300 })
                {
                    var filter = new FilterControl { Dock = DockStyle.Top };
                    var tree = new UserTree { Dock = DockStyle.Fill };
                    var page = new Button { Dock = DockStyle.Right };
                    form.Controls.Add(tree);
                    form.Controls.Add(page);
                    form.Controls.Add(filter);
                    tree.AddColumnHead("Name", 150, true);
                    filter.textChangedEvent += tree.Filter;
                    // The page reload after a selection change takes the focus (Mono's tab control does).
                    tree.selectionChanged += (targets, databaseID) => page.Focus();
                    form.Show();
                    Pump(100);

                    // The view is activated while its tree is still empty.
                    filter.Filter(true);
                    var first = tree.AddNode(null, new DBTreeListViewNode("FakeCam", "f"));
                    tree.AddNode(null, new DBTreeListViewNode("SecondCam", "s"));
                    first.Selected = true;
                    var box = filter.Controls.OfType<FilterCombobox>().Single();
                    box.Focus();
                    Pump(50);

                    box.SelectedText = "S";
                    Pump(50);
                    Assert.False(first.Visible);
                    Assert.True(filter.IsFocused);
                }
            });
        }

#if DEVICES_IN_BUILD
        /// <summary>
        /// The My Devices tree (SCTreeView) with the node type it gives its device rows.
        /// </summary>
        private class UserSystemTree : SCTreeView
        {
            public UserSystemTree() : base(new Britetec.VidosLite.ConfigManager.Controls.ResourceView(), ViewStyleEn.Devices)
            {
            }

            public Point Hover(Node node)
            {
                Rectangle b = node?.Bounds ?? new Rectangle(0, Height - 60, 0, 0);
                var p = new Point(Columns[0].Bounds.X + 40, Columns[0].Bounds.Height + AutoScrollPosition.Y + b.Y + b.Height / 2);
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
                return p;
            }

            public void Press(Node node, MouseButtons button)
            {
                Point p = Hover(node);
                OnMouseDown(new MouseEventArgs(button, 1, p.X, p.Y, 0));
                OnMouseUp(new MouseEventArgs(button, 1, p.X, p.Y, 0));
            }

            /// <summary>
            /// Presses the left button on the row and moves with it held, as a drag starts.
            /// </summary>
            public void StartDrag(Node node)
            {
                Point p = Hover(node);
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y + 8, 0));
            }
        }

        [Fact]
        public void APressOnADeviceRowOfMyDevicesSelectsItsDevice()
        {
            OnUiThread(() =>
            {
                if (DeviceTypes.DeviceTypeInfo.Count == 0)
                {
                    DeviceTypes.Init();
                }
                using (var form = new Form { Width = 420, Height = 300 })
                {
                    var tree = new UserSystemTree { Dock = DockStyle.Fill };
                    form.Controls.Add(tree);
                    var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "Gate", new Britetec.VidosLite.ConfigManager.RcppTools.Url("127.0.0.1:1"));
                    var row = tree.AddNode(null, new SCTreeNode(null, device, 0, 0, false, true, new string[0], SCTreeView.ViewStyleEn.Devices));
                    form.Show();
                    tree.Refresh();
                    Pump(100);
                    int selected = -1;
                    tree.selectionChanged += (targets, id) => selected = targets.Devices.Count();

                    tree.Press(row, MouseButtons.Right);
                    Assert.Same(row, tree.SelectedNode);
                    // The status bar counts the devices of the selection; the context menu takes the device rows (type 4).
                    Assert.Equal(1, selected);
                    Assert.Single(tree.GetSelectedNodesList(null, 4u));
                }
            });
        }
        [Fact]
        public void ADeviceRowInAGroupIsFoundByTheAllocatorAsADeviceOfItsGroup()
        {
            OnUiThread(() =>
            {
                if (DeviceTypes.DeviceTypeInfo.Count == 0)
                {
                    DeviceTypes.Init();
                }
                using (var form = new Form { Width = 420, Height = 300 })
                {
                    var tree = new UserSystemTree { Dock = DockStyle.Fill };
                    form.Controls.Add(tree);
                    var group = (SCTreeNode)tree.AddNode(null, new SCTreeNode("Hall", (uint)SCTreeNodeType.Group), true);
                    var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "Gate", new Britetec.VidosLite.ConfigManager.RcppTools.Url("127.0.0.1:1"));
                    var row = (SCTreeNode)tree.AddNode(group, new SCTreeNode(null, device, 7, 0, false, true, new string[0], SCTreeView.ViewStyleEn.Devices), true);

                    // Save (RemoveUnusedDevices) keeps a database device whose row it finds; a miss removes and re-creates it.
                    Assert.Same(row, tree.GetNode(device.URL.ID, null, (ushort)SCTreeNodeType.Device, 7));
                    // A move is refused for rows of these types (DragDropAllowedOnSystemTree).
                    Assert.False(row.IsType((uint)(SCTreeNodeType.LocalRelatedMasterDevice | SCTreeNodeType.LocalGroup)));
                    // The group a save writes for the device.
                    Assert.Equal("Hall", row.GetDeviceGroupPath());
                    Assert.Equal("device", Britetec.VidosLite.ConfigManager.Resources.Devices.ConfigService.XMLTreeTools.NodeNames[SCTreeNodeType.Device]);
                }
            });
        }

        [Fact]
        public void HoveringADeviceRowShowsItsStatusForEveryStatus()
        {
            OnUiThread(() =>
            {
                if (DeviceTypes.DeviceTypeInfo.Count == 0)
                {
                    DeviceTypes.Init();
                }
                if (DeviceManager.SynchronizingObject == null)
                {
                    DeviceManager.Init(new Sanford.Threading.DelegateQueue());
                }
                using (var form = new Form { Width = 420, Height = 300 })
                {
                    var tree = new UserSystemTree { Dock = DockStyle.Fill };
                    form.Controls.Add(tree);
                    var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "Gate", new Britetec.VidosLite.ConfigManager.RcppTools.Url("127.0.0.1:1"));
                    var row = (DBTreeListViewNode)tree.AddNode(null, new SCTreeNode(null, device, 0, 0, false, true, new string[0], SCTreeView.ViewStyleEn.Devices));
                    form.Show();
                    tree.Refresh();
                    Pump(100);
                    Exception error = null;
                    ThreadExceptionEventHandler onError = (sender, e) => error = e.Exception;
                    Application.ThreadException += onError;
                    try
                    {
                        var texts = new[] { "Unreachable", "Not authenticated", "Authenticated", "Authentication failed", "Authorization required" };
                        foreach (DeviceStatus status in Enum.GetValues(typeof(DeviceStatus)).Cast<DeviceStatus>().Distinct())
                        {
                            device.Status = status;
                            tree.Hover(null);
                            tree.Hover(row);
                            // The tooltip shows one second after the pointer came onto the row.
                            Func<string> body = () => row.NodeSuperTooltipProvider == null ? null : tree.SuperTooltip.GetSuperTooltip(row.NodeSuperTooltipProvider)?.BodyText;
                            Pump(5000, () => error != null || body() == texts[(int)status]);
                            Assert.Null(error);
                            Assert.Equal(texts[(int)status], body());
                        }
                    }
                    finally
                    {
                        Application.ThreadException -= onError;
                    }
                }
            });
        }

        [Fact]
        public void ADragStartedOnADeviceRowOpensNoTooltipUnderThePointer()
        {
            // Device Allocator: a device row dragged onto a group of the same tree. The drag loop runs the timers,
            // and a tooltip window under the pointer took the drop from the tree (the drag ended with no effect).
            OnUiThread(() =>
            {
                if (DeviceTypes.DeviceTypeInfo.Count == 0)
                {
                    DeviceTypes.Init();
                }
                if (DeviceManager.SynchronizingObject == null)
                {
                    DeviceManager.Init(new Sanford.Threading.DelegateQueue());
                }
                // The button state X reports while the user holds the left button.
                var mouseState = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("MouseState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                using (var form = new Form { Width = 420, Height = 300 })
                {
                    var tree = new UserSystemTree { Dock = DockStyle.Fill };
                    form.Controls.Add(tree);
                    var device = new RcppDevice(DeviceType.Camera_RcpPlus_Installer, "Gate", new Britetec.VidosLite.ConfigManager.RcppTools.Url("127.0.0.1:1"));
                    var row = (DBTreeListViewNode)tree.AddNode(null, new SCTreeNode(null, device, 0, 0, false, true, new string[0], SCTreeView.ViewStyleEn.Devices));
                    form.Show();
                    tree.Refresh();
                    Pump(100);
                    var before = Application.OpenForms.Cast<Form>().ToList();
                    mouseState.SetValue(null, MouseButtons.Left);
                    try
                    {
                        tree.StartDrag(row);
                        Pump(1800);
                        Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => !before.Contains(f) && f.Visible);
                    }
                    finally
                    {
                        mouseState.SetValue(null, MouseButtons.None);
                    }
                }
            });
        }
#endif
    }
}
