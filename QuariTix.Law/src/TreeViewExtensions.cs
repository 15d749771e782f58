/*
 * Extension methods that walk Windows Forms tree views and tree nodes depth-first to collect or
 * search nodes, and that change how a view reacts to double-clicks and draws selection. The public
 * overloads for a view or a node hand that object's child collection to private recursive helpers.
 * A view's root nodes are therefore included, but a node's own self never is. Non-generic
 * overloads forward to the generic ones with T set to TreeNode. Two methods attach event handlers
 * instead of returning data.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace QuariTix.Law
{
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Returns every node under treeNode at any depth, excluding treeNode itself.
        /// </summary>
        public static List<TreeNode> GetDescendantNodes(this TreeNode treeNode)
        {
            return GetDescendantNodes<TreeNode>(treeNode.Nodes);
        }
        public static List<T> GetDescendantNodes<T>(this TreeNode treeNode) where T : TreeNode
        {
            return GetDescendantNodes<T>(treeNode.Nodes);
        }
        public static List<TreeNode> GetDescendantNodes(this TreeView treeView)
        {
            return GetDescendantNodes<TreeNode>(treeView.Nodes);
        }
        public static List<T> GetDescendantNodes<T>(this TreeView treeView) where T : TreeNode
        {
            return GetDescendantNodes<T>(treeView.Nodes);
        }

        /// <summary>
        /// Allocates the list that the recursive overload fills. A view or node with no children
        /// yields an empty list, not null.
        /// </summary>
        private static List<T> GetDescendantNodes<T>(TreeNodeCollection treeNodes) where T : TreeNode
        {
            var foundNodes = new List<T>();
            GetDescendantNodes(treeNodes, foundNodes);
            return foundNodes;
        }

        /// <summary>
        /// Pre-order walk: each node is added before its children. For roots A and D, where A has
        /// child B and B has child C, the result is A, B, C, D. The cast throws
        /// InvalidCastException if any node in the tree is not a T.
        /// </summary>
        private static void GetDescendantNodes<T>(TreeNodeCollection treeNodes, ICollection<T> foundNodes) where T : TreeNode
        {
            for (int i = 0; i < treeNodes.Count; i++)
            {
                T treeNode = (T)treeNodes[i];
                foundNodes.Add(treeNode);
                if (treeNode.Nodes.Count > 0)
                {
                    GetDescendantNodes(treeNode.Nodes, foundNodes);
                }
            }
        }

        /// <summary>
        /// Returns the first node in pre-order that matches condition, or null if no node matches.
        /// </summary>
        public static T FindNode<T>(this TreeView treeView, System.Predicate<T> condition) where T : TreeNode
        {
            return FindNode(treeView.Nodes, condition);
        }

        public static TreeNode FindNode(this TreeView treeView, System.Predicate<TreeNode> condition)
        {
            return treeView.FindNode<TreeNode>(condition);
        }

        /// <summary>
        /// Collects every matching node in pre-order. A non-matching node's children are still
        /// searched.
        /// </summary>
        public static List<T> FindNodes<T>(this TreeView treeView, System.Predicate<T> condition)
             where T : TreeNode
        {
            List<T> foundNodes = new List<T>();
            FindNodes(treeView.Nodes, condition, foundNodes);
            return foundNodes;
        }

        public static List<TreeNode> FindNodes(this TreeView treeView, System.Predicate<TreeNode> condition)
        {
            return treeView.FindNodes<TreeNode>(condition);
        }

        public static T FindNode<T>(this TreeNode treeNode, System.Predicate<T> condition) where T : TreeNode
        {
            return FindNode(treeNode.Nodes, condition);
        }

        public static TreeNode FindNode(this TreeNode treeNode, System.Predicate<TreeNode> condition)
        {
            return treeNode.FindNode<TreeNode>(condition);
        }

        public static List<T> FindNodes<T>(this TreeNode treeNode, System.Predicate<T> condition)
            where T : TreeNode
        {
            List<T> foundNodes = new List<T>();
            FindNodes(treeNode.Nodes, condition, foundNodes);
            return foundNodes;
        }

        public static List<TreeNode> FindNodes(this TreeNode treeNode, System.Predicate<TreeNode> condition)
        {
            return treeNode.FindNodes<TreeNode>(condition);
        }
        /// <summary>
        /// A shared flag is captured by all three handlers. Every mouse down recomputes it, setting
        /// it true only for a multi-click on a node's label or image. The flag keeps its value
        /// until the next mouse down, so it also decides expands and collapses triggered in
        /// between. A double-click on the plus/minus glyph still toggles the node.
        /// </summary>
        public static void CancelExpandOrCollapseWhenDoubleClick(this TreeView treeView)
        {
            var cancelExpandCollapse = false;
            treeView.MouseDown += (sender, e) =>
            {
                var hitTest = treeView.HitTest(e.Location);
                cancelExpandCollapse = e.Clicks > 1 && (hitTest.Location == TreeViewHitTestLocations.Label
                    || hitTest.Location == TreeViewHitTestLocations.Image);
            };
            treeView.BeforeExpand += (sender, e) => e.Cancel = cancelExpandCollapse;
            treeView.BeforeCollapse += (sender, e) => e.Cancel = cancelExpandCollapse;
        }

        /// <summary>
        /// Make TreeView show the blue highlighted text effect like win7/Notepad++/Source Insight when a node is selected
        /// </summary>
        public static void HighlightSelectedNodeForWin7(this TreeView treeView)
        {
            // With OwnerDrawText, the control still draws lines, glyphs and images, and the
            // handler draws only the text area.
            treeView.DrawMode = TreeViewDrawMode.OwnerDrawText;
            treeView.DrawNode += new DrawTreeNodeEventHandler(treeView_DrawNode);
        }

        /// <summary>
        /// Selected and focused nodes get a Color.Empty fill, which is fully transparent, and black
        /// text. Selected nodes in an unfocused view get the node's BackColor and blue text. All
        /// other nodes get BackColor and black text.
        /// </summary>
        static void treeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (e.Node.IsSelected)
            {
                if (e.Node.TreeView.Focused)
                {
                    using (Brush brush = new SolidBrush(Color.Empty))
                    {
                        e.Graphics.FillRectangle(brush, e.Node.Bounds);
                    }
                    e.Graphics.DrawString(e.Node.Text, e.Node.TreeView.Font, Brushes.Black, e.Bounds);
                }
                else
                {

                    using (Brush brush = new SolidBrush(e.Node.BackColor))
                    {
                        e.Graphics.FillRectangle(brush, e.Node.Bounds);
                    }
                    e.Graphics.DrawString(e.Node.Text, e.Node.TreeView.Font, Brushes.Blue, e.Bounds);
                }
            }
            else
            {
                using (Brush brush = new SolidBrush(e.Node.BackColor))
                {
                    e.Graphics.FillRectangle(brush, e.Node.Bounds);
                }
                e.Graphics.DrawString(e.Node.Text, e.Node.TreeView.Font, Brushes.Black, e.Bounds);
            }
        }

        /// <summary>
        /// The condition is tested on a node before its children, so a matching parent wins over
        /// matching descendants.
        /// </summary>
        private static T FindNode<T>(TreeNodeCollection nodes, System.Predicate<T> condition) where T : TreeNode
        {
            T foundNode = null;
            for (int i = 0; i < nodes.Count; i++)
            {
                T treeNode = (T)nodes[i];
                // For roots A (child B) and C, with only B and C matching, A fails, B is returned
                // from A's subtree, and the loop stops before C.
                foundNode = condition(treeNode) ? treeNode : FindNode(treeNode.Nodes, condition);
                if (foundNode != null)
                {
                    break;
                }
            }
            return foundNode;
        }

        /// <summary>
        /// Recursion runs whether or not the node matched, so a matching parent and a matching
        /// child are both added.
        /// </summary>
        private static void FindNodes<T>(TreeNodeCollection nodes, System.Predicate<T> condition, List<T> foundNodes) where T : TreeNode
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                var treeNode = (T)nodes[i];
                if (condition(treeNode))
                {
                    foundNodes.Add(treeNode);
                }
                FindNodes<T>(treeNode.Nodes, condition, foundNodes);
            }
        }
    }
}
