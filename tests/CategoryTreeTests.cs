/*
 * Checks the category tree against the law database and two TreeView helpers. The first test seeds
 * a three-level branch and a second root through DataProvider, loads them into CategoryTreeView,
 * and follows selection through NodeClick, SelectedCategory and SelectCategory before trying the
 * node search helpers. The second test uses reflection to call the protected OnMouseDown and
 * OnDrawNode, so clicks and painting happen without real input.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using QuariTix.Law;
using Xunit;

namespace Tests
{
    public class CategoryTreeTests
    {
        [Fact]
        public void TreeLoadsCategoriesToAnyDepthAndSelects()
        {
            // Emptying the Category table first leaves only the four rows inserted here, which the
            // counts below rely on.
            LawDataTests.ClearCategories();
            var civil = new CategoryInfo { Name = "民法" };
            DataProvider.InsertCategory(civil);
            var contract = new CategoryInfo { Name = "合同法", ParentID = civil.ID };
            DataProvider.InsertCategory(contract);
            var sale = new CategoryInfo { Name = "买卖合同", ParentID = contract.ID };
            DataProvider.InsertCategory(sale);
            DataProvider.InsertCategory(new CategoryInfo { Name = "刑法" });

            var tree = new CategoryTreeView();
            // A freshly built tree already holds five images in its list.
            Assert.Equal(5, tree.ImageList.Images.Count);
            CategoryInfo clicked = null;
            tree.NodeClick += (s, e) => clicked = (CategoryInfo)e.Node.Tag;
            // Showing the form gives the tree a window handle before LoadCategory fills it.
            new Form { Controls = { tree } }.Show();
            tree.LoadCategory();

            // Only categories without a parent appear at the top, in insertion order, and the
            // third level is reached through nested Nodes.
            Assert.Equal(new[] { "民法", "刑法" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("买卖合同", tree.Nodes[0].Nodes[0].Nodes[0].Text);
            // Loading selects the first root and raises NodeClick for it, so clicked is already
            // set without any click.
            Assert.Equal(civil.ID, clicked.ID);
            Assert.Equal(civil.ID, tree.SelectedCategory.ID);

            // SelectCategory reaches a node three levels down and raises NodeClick again.
            tree.SelectCategory(sale.ID);
            Assert.Equal(sale.ID, clicked.ID);
            Assert.Equal(sale.ID, tree.SelectedCategory.ID);

            // On the tree itself the count covers every level: 民法, 合同法, 买卖合同 and 刑法.
            Assert.Equal(4, tree.GetDescendantNodes().Count);
            Assert.Equal(new[] { "合同法", "买卖合同" }, tree.Nodes[0].GetDescendantNodes().Select(n => n.Text));
            // FindNode returns the first match in depth-first order, and Level > 0 skips the
            // roots, so 合同法 is found rather than 民法.
            Assert.Equal("合同法", tree.FindNode(n => n.Text.EndsWith("法") && n.Level > 0).Text);
            // A node's own search covers only its descendants, never the node itself.
            Assert.Null(tree.Nodes[0].FindNode(n => n.Text == "民法"));
            // Three names end in 法, but 买卖合同 does not.
            Assert.Equal(3, tree.FindNodes(n => n.Text.EndsWith("法")).Count);
            Assert.Single(tree.Nodes[0].FindNodes(n => n.Text.EndsWith("法")));
        }

        [Fact]
        public void DoubleClickDoesNotExpandAndSelectionIsDrawnInBlue()
        {
            var tree = new TreeView { Dock = DockStyle.Fill };
            var root = tree.Nodes.Add("root");
            root.Nodes.Add("child");
            var other = tree.Nodes.Add("other");
            tree.CancelExpandOrCollapseWhenDoubleClick();
            tree.HighlightSelectedNodeForWin7();
            using (var form = new Form { Width = 200, Height = 200 })
            {
                var box = new TextBox();
                form.Controls.Add(box);
                form.Controls.Add(tree);
                form.Show();
                Application.DoEvents();

                // A mouse-down with a click count of 2 makes the following Expand do nothing, and
                // a single click afterwards lets it work again.
                MouseDown(tree, root.Bounds, 2);
                root.Expand();
                Assert.False(root.IsExpanded);
                MouseDown(tree, root.Bounds, 1);
                root.Expand();
                Assert.True(root.IsExpanded);

                Assert.Equal(TreeViewDrawMode.OwnerDrawText, tree.DrawMode);
                tree.SelectedNode = other;
                // Focus moves to the text box, so the selected node is drawn while the tree is
                // unfocused.
                box.Focus();
                var bmp = new Bitmap(100, 20);
                using (var g = Graphics.FromImage(bmp))
                    typeof(TreeView).GetMethod("OnDrawNode", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(tree, new object[] { new DrawTreeNodeEventArgs(g, other, new Rectangle(0, 0, 100, 20), TreeNodeStates.Selected) });
                // Scans all 100 × 20 = 2000 pixels for at least one strongly blue pixel.
                Assert.Contains(Enumerable.Range(0, 2000).Select(i => bmp.GetPixel(i % 100, i / 100)), c => c.B > 200 && c.R < 50 && c.G < 50);
            }
        }

        /// <summary>
        /// Sends a left-button press 2 pixels inside the node's bounds straight to the protected
        /// handler.
        /// </summary>
        static void MouseDown(TreeView tree, Rectangle bounds, int clicks)
        {
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, clicks, bounds.Left + 2, bounds.Top + 2, 0) });
        }
    }
}
