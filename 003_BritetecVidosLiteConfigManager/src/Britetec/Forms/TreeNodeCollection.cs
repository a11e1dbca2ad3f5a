/*
 * Typed TreeNode list built on CollectionBase in which every operation takes the static
 * TreeView.tvlock, the same lock TreeNode uses for its recursive walks. When a node is not a
 * direct member, Remove and Contains search the whole subtree. Removing a direct member that has a
 * TreeView also detaches the controls of that node and its descendants and repaints the tree.
 * Events report each Remove call and each Clear.
 */
namespace Britetec.Forms
{
    using System;
    using System.Collections;
    using System.Windows.Forms;

    public class TreeNodeCollection : CollectionBase
    {
        public delegate void CollectionItemRemovedEvent(object sender, TreeNode node);
        public event CollectionItemRemovedEvent CollectionItemRemoved;

        public delegate void CollectionItemsClearedEvent(object sender);
        public event CollectionItemsClearedEvent CollectionItemsCleared;


        public TreeNodeCollection()
            : base()
        {
        }

        public TreeNodeCollection(TreeNode[] nodelist)
            : base()
        {
            // The lock is held for the whole fill, so other users of tvlock never see a partly
            // filled collection.
            lock (TreeView.tvlock)
            {
                foreach (TreeNode node in nodelist)
                {
                    List.Add(node);
                }
            }
        }

        public void Add(TreeNode node)
        {
            lock (TreeView.tvlock)
            {
                List.Add(node);
            }
        }

        public void Insert(int index, TreeNode node)
        {
            lock (TreeView.tvlock)
            {
                List.Insert(index, node);
            }
        }

        public int IndexOf(TreeNode node)
        {
            lock (TreeView.tvlock)
            {
                return List.IndexOf(node);
            }
        }

        public void Remove(TreeNode node)
        {
            lock (TreeView.tvlock)
            {
                if (List.Contains(node))
                {
                    List.Remove(node);
                    // Controls are unlinked and the tree repainted only when the removed node has
                    // a TreeView. A node without one keeps its controls parented.
                    if (node.TreeView != null)
                    {
                        unlinkControls(node);
                        node.TreeView.Invalidate();
                    }
                }
                else
                {
                    // Check sub nodes...
                    foreach (TreeNode treeNode in this.List)
                    {
                        // Each child's collection repeats this search, so removing a node that is
                        // found nowhere walks the whole subtree.
                        treeNode.Nodes.Remove(node);
                    }
                }

                // Fires for every Remove call, whether or not the node was found at this level or
                // below, and runs while the lock is held. Nested Remove calls on child collections
                // raise their own events as well.
                if (this.CollectionItemRemoved != null)
                    this.CollectionItemRemoved(this, node);
            }
        }

        public bool Contains(TreeNode node)
        {
            lock (TreeView.tvlock)
            {
                if (List.Contains(node))
                {
                    return true;
                }
                else
                {
                    foreach (TreeNode treeNode in this.List)
                    {
                        // Depth-first search through each child's collection, which takes the same
                        // lock again on the same thread.
                        if (treeNode.Nodes.Contains(node))
                            return true;
                    }
                    return false;
                }
            }
        }

        public TreeNode Item(int index)
        {
            lock (TreeView.tvlock)
            {
                return (TreeNode)List[index];
            }
        }

        /// <summary>
        /// Hides object.MemberwiseClone. Builds a new collection holding the same node references
        /// and no event subscribers.
        /// </summary>
        public TreeNodeCollection MemberwiseClone()
        {
            lock (TreeView.tvlock)
            {
                TreeNodeCollection clone = new TreeNodeCollection();
                foreach (TreeNode node in List)
                {
                    clone.Add(node);
                }
                return clone;
            }
        }

        public new void CopyTo(Array array, int index)
        {
            lock (TreeView.tvlock)
            {
                List.CopyTo(array, index);
            }
        }

        /// <summary>
        /// Sets Parent to null on each non-null control of the node and of all its descendants,
        /// which takes them out of whatever container holds them.
        /// </summary>
        static void unlinkControls(TreeNode node)
        {
            lock (TreeView.tvlock)
            {
                if (node.Controls != null)
                {
                    foreach (Control ctrl in node.Controls)
                    {
                        if (ctrl != null)
                            ctrl.Parent = null;
                    }
                }
                foreach (TreeNode sub in node.Nodes)
                {
                    unlinkControls(sub);
                }
            }
        }

        /// <summary>
        /// Hides CollectionBase.Clear, so a call made through a CollectionBase reference skips this
        /// lock and this event. Unlike Remove, clearing neither unlinks controls nor invalidates a
        /// tree.
        /// </summary>
        public new void Clear()
        {
            lock (TreeView.tvlock)
            {
                List.Clear();

                if (this.CollectionItemsCleared != null)
                    this.CollectionItemsCleared(this);
            }
        }
    }
}
