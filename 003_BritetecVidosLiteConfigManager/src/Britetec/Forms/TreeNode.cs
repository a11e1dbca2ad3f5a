/*
 * Node of a custom tree whose text can hold tab-separated columns. Columns are read or replaced by
 * index, and nodes sort by a column chosen through the owning tree's Sorting value. Children are
 * kept in a TreeNodeCollection. The recursive greyed-out walk locks the static TreeView.tvlock,
 * the same lock that collection uses. Setters for Text, Icon and OverlayIcon invalidate the owning
 * TreeView when one is assigned, so those changes repaint.
 */
namespace Britetec.Forms
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class TreeNode : IComparable
    {
        public string Text
        {
            get { return m_text; }
            set
            {
                this.m_text = value;
                if (TreeView != null)
                {
                    this.TreeView.Invalidate();
                }
            }
        }

        public string DisplayText
        {
            get
            {
                // Falls back to Text until a display text is set; assigning null restores the
                // fallback. This setter does not invalidate the tree.
                if (this.m_displayText == null)
                    return Text;
                else
                    return this.m_displayText;
            }
            set { this.m_displayText = value; }
        }

        public Image Icon
        {
            get { return this.m_icon; }
            set
            {
                this.m_icon = value;
                if (this.TreeView != null)
                    this.TreeView.Invalidate();
            }
        }

        public Image OverlayIcon
        {
            get { return this.m_overlayIcon; }
            set
            {
                this.m_overlayIcon = value;
                if (this.TreeView != null)
                    this.TreeView.Invalidate();
            }
        }

        public bool Visible
        {
            get { return this.m_visible; }
            set { this.m_visible = value; }
        }

        public bool GreyedOut
        {
            get { return this.m_greyedOut; }
            set { this.m_greyedOut = value; }
        }

        public bool GreyedOutRecursive
        {
            get
            {
                // The getter is true if this node or any descendant is greyed out. Children are
                // checked only when this node itself is not greyed out. The recursion re-enters
                // the same static lock, which Monitor allows on one thread.
                if (!GreyedOut)
                {
                    lock (Britetec.Forms.TreeView.tvlock)
                    {
                        foreach (TreeNode node in this.Nodes)
                        {
                            if (node.GreyedOutRecursive)
                                return true;
                        }
                    }
                }
                return GreyedOut;
            }
            set
            {
                // The setter pushes the same value down to every descendant.
                this.GreyedOut = value;
                lock (Britetec.Forms.TreeView.tvlock)
                {
                    foreach (TreeNode node in this.Nodes)
                    {
                        node.GreyedOutRecursive = value;
                    }
                }
            }
        }

        public TreeNodeCollection Nodes;
        public bool IsExpanded;
        public bool IsSelected;
        public bool IsFolder;
        public bool IsDragSource;
        private string m_text;
        private string m_toolTipText = "";
        private string m_displayText;
        private Image m_icon;
        private Image m_overlayIcon;
        private bool m_visible = true;
        public bool m_greyedOut = false;
        public TreeView TreeView;

        public string ToolTipText
        {
            get { return m_toolTipText; }
            set { m_toolTipText = value; }
        }

        public TreeNode()
        {
            this.Nodes = new TreeNodeCollection();
            // This constructor leaves the text null, so GetText, SetText and column sorting expect
            // Text to be assigned before they run.
            this.IsExpanded = true;
        }

        public TreeNode(string name)
        {
            // Text is assigned before Nodes exists. The setter only touches TreeView, which is
            // still null at this point.
            this.Text = name;
            this.Nodes = new TreeNodeCollection();
            this.IsExpanded = true;
        }

        public string GetText(int col)
        {
            // Example: for text "Front\t5", column 0 is "Front", column 1 is "5", and column 2 is
            // "" because it lies past the end.
            string[] cols = m_text.Split("\t".ToCharArray());
            if (col < cols.Length)
            {
                return cols[col];
            }
            else
            {
                return "";
            }
        }

        public Control[] Controls;

        public Control GetControl(int index)
        {
            // Returns null both when no control array is set and when the index is beyond its
            // length.
            if (Controls == null)
                return null;

            if (Controls.Length > index)
                return Controls[index];
            else
                return null;
        }

        public void SetText(int col, string val)
        {
            // Only an existing column is replaced, and the columns are joined back with tabs. For
            // example, "a\tb" with SetText(1, "c") becomes "a\tc". An index past the end leaves
            // the text unchanged. The tree is invalidated either way, because writing m_text
            // bypasses the Text setter.
            string[] cols = m_text.Split("\t".ToCharArray());
            if (col < cols.Length)
            {
                cols[col] = val;
                m_text = "";
                for (int i = 0; i < cols.Length; i++)
                {
                    if (i > 0)
                        m_text += "\t";
                    m_text += cols[i];
                }
            }

            this.TreeView?.Invalidate();
        }

        public virtual void onClick()
        {
        }

        private string getField(int index)
        {
            //Returns the index column of the tree node text
            //This field will be used when the treeview is sorted
            //by items 1, 2, 3 ... (a "csv" style of text format)
            string[] arr = this.Text.Split("\t".ToCharArray(), index);
            // The field index is 1-based. Splitting with a count of index makes the last part hold
            // the rest of the text: for "a\tb\tc", index 2 gives "b\tc". Fewer parts than index
            // throws.
            if (arr.Length < index)
                throw new InvalidOperationException();

            return arr[index - 1];
        }

        //sorting
        public int CompareTo(object obj)
        {
            // The magnitude of Sorting picks the 1-based column and its sign picks the direction.
            // A node without a TreeView compares whole texts in ascending order. Example: Sorting
            // -3 compares column index 2 and then negates the result for descending order.
            int criteria = this.TreeView == null ? 1 : this.TreeView.Sorting;
            int result = 0;
            int col = criteria > 0 ? criteria : -criteria;
            if (col == 1)
            {
                // Column 1 compares the whole text, tabs included, not just the first field.
                result = this.Text.CompareTo(((TreeNode)obj).Text);
            }
            else
            {
                // TreeView is non-null here, since a null TreeView forces criteria 1 and takes the
                // branch above.
                if (this.TreeView.ColIsIpAddress)
                {
                    // Cells that are not addresses sort before those that are.
                    result = this.CompareIpAddress(this.GetText(col - 1), ((TreeNode)obj).GetText(col - 1));
                }
                else
                {
                    result = this.GetText(col - 1).CompareTo(((TreeNode)obj).GetText(col - 1));
                }
            }
            if (criteria < 0)
                result = -result;

            return result;
        }

        private int CompareIpAddress(string ip1, string ip2)
        {
            // When both cells fail to parse, they compare as plain strings. When only one parses,
            // the parsed one sorts after the other.
            System.Net.IPAddress address1;
            System.Net.IPAddress address2;
            bool ok1 = System.Net.IPAddress.TryParse(ip1, out address1);
            bool ok2 = System.Net.IPAddress.TryParse(ip2, out address2);
            if (!ok1 || !ok2)
            {
                if (ok1 == ok2)
                    return string.Compare(ip1, ip2);
                return ok1 ? 1 : -1;
            }

            byte[] bytes1 = address1.GetAddressBytes();
            byte[] bytes2 = address2.GetAddressBytes();

            // A 4-byte IPv4 address sorts before a 16-byte IPv6 one. Addresses of equal length
            // compare byte by byte as numbers, so a byte of 2 sorts before 10, unlike text order.
            if (bytes1.Length != bytes2.Length)
            {
                if (bytes1.Length > bytes2.Length)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                int comparison = 0;
                for (int i = 0; i < bytes1.Length; i++)
                {
                    comparison = bytes1[i].CompareTo(bytes2[i]);
                    if (comparison != 0)
                    {
                        return comparison;
                    }
                }
                // Reached only when every byte is equal, so the result is 0.
                return comparison;
            }
        }
    }
}
