/*
 * Opens the main window over the three articles indexed by LawIndexTests and checks the category
 * tree, the article list for a chosen category, the search box and button, the hit-count label and
 * the read-only preview box. Controls are found by type through GetControls, so these tests depend
 * on the form having exactly one ListView, one Button, one Label and one editable TextBox.
 */
using System.Linq;
using System.Windows.Forms;
using Garlebex.Share.Extensions;
using QuariTix.Law;
using Xunit;

namespace Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Indexes first, then creates and shows the form. DoEvents runs the pending messages so
        /// load-time handlers have filled the tree and list before any assert.
        /// </summary>
        static MainForm Open(out CategoryInfo[] categories)
        {
            categories = LawIndexTests.IndexArticles();
            var form = new MainForm();
            form.Show();
            Application.DoEvents();
            return form;
        }

        static string[] Titles(MainForm form)
        {
            // Sorted by text, so assertions do not depend on the order of rows in the list.
            return form.GetControls<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void WindowShowsTheTreeAndTheFirstCategory()
        {
            CategoryInfo[] categories;
            using (var form = Open(out categories))
            {
                var tree = form.GetControls<CategoryTreeView>().Single();
                // Only root categories appear at the top level; 合同法 sits under 民法.
                Assert.Equal(new[] { "民法", "刑法" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal("合同法", tree.Nodes[0].Nodes[0].Text);
                Assert.Equal(TreeViewDrawMode.OwnerDrawText, tree.DrawMode);
                // On open, the first root is selected. It has no articles of its own because they
                // are filed under its child, so the list starts empty.
                Assert.Equal(categories[0].ID, tree.SelectedCategory.ID);
                Assert.Empty(Titles(form));
            }
        }

        [Fact]
        public void ChoosingACategoryListsItsArticles()
        {
            CategoryInfo[] categories;
            using (var form = Open(out categories))
            {
                form.GetControls<CategoryTreeView>().Single().SelectCategory(categories[1].ID);
                Assert.Equal(new[] { "合同的效力", "合同的订立" }, Titles(form));
                var item = form.GetControls<ListView>().Single().Items[0];
                // Sub-item 1 holds the category name and sub-item 2 the article time.
                Assert.Equal(new[] { "合同法", "2026-12-13" }, new[] { item.SubItems[1].Text, item.SubItems[2].Text });
            }
        }

        [Fact]
        public void SearchListsTheHitsWithTheirCount()
        {
            CategoryInfo[] categories;
            using (var form = Open(out categories))
            {
                // The editable box is the search field; the read-only one shows the Html of the
                // selected hit.
                var search = form.GetControls<TextBox>().Single(b => !b.ReadOnly);
                var button = form.GetControls<Button>().Single();
                search.Text = "刑事责任";
                button.PerformClick();
                Assert.Equal(new[] { "犯罪" }, Titles(form));
                // The label text includes the hit count, 1 here.
                Assert.Contains("1", form.GetControls<Label>().Single().Text);

                form.GetControls<ListView>().Single().Items[0].Selected = true;
                Assert.Equal("故意犯罪，应当负<font color=\"red\">刑事责任</font>。", form.GetControls<TextBox>().Single(b => b.ReadOnly).Text);

                // A blank query leaves the previous hits in the list.
                search.Text = " ";
                button.PerformClick();
                Assert.Equal(new[] { "犯罪" }, Titles(form));
            }
        }
    }
}
