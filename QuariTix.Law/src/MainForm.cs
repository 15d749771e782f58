/*
 * Wires the main window. Loading the form fills the category tree. Clicking a category node, or
 * the search button, fills the article list through ShowArticles. Selecting a row shows that
 * article's Html in the text box. Each list row carries its HtmlDoc in Tag, which the selection
 * handler casts back. A search asks for the first page of PageLength hits and shows the reported
 * total in countLabel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QuariTix.Law
{
	/// <summary>
	/// The main window: the category tree on the left; on the right the search box, the articles of the chosen
	/// category or of a search, and the chosen article.
	/// </summary>
	public partial class MainForm : Form
	{
		/// <summary>
		/// How many hits a search lists.
		/// </summary>
		const int PageLength = 100;

		#region "Constructors"

		public MainForm()
		{
			InitializeComponent();
			categoryTree.HighlightSelectedNodeForWin7();
			categoryTree.CancelExpandOrCollapseWhenDoubleClick();
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.categoryTree = new CategoryTreeView();
			this.searchPanel = new System.Windows.Forms.Panel();
			this.searchBox = new System.Windows.Forms.TextBox();
			this.searchButton = new System.Windows.Forms.Button();
			this.countLabel = new System.Windows.Forms.Label();
			this.articleList = new System.Windows.Forms.ListView();
			this.titleColumn = new System.Windows.Forms.ColumnHeader();
			this.categoryColumn = new System.Windows.Forms.ColumnHeader();
			this.timeColumn = new System.Windows.Forms.ColumnHeader();
			this.htmlBox = new System.Windows.Forms.TextBox();
			this.searchPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// categoryTree
			// 
			this.categoryTree.Dock = System.Windows.Forms.DockStyle.Left;
			this.categoryTree.Width = 220;
			this.categoryTree.NodeClick += new System.Windows.Forms.TreeViewEventHandler(this.categoryTree_NodeClick);
			// 
			// searchPanel
			// 
			this.searchPanel.Controls.Add(this.countLabel);
			this.searchPanel.Controls.Add(this.searchButton);
			this.searchPanel.Controls.Add(this.searchBox);
			this.searchPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.searchPanel.Height = 32;
			// 
			// searchBox
			// 
			this.searchBox.Location = new System.Drawing.Point(6, 6);
			this.searchBox.Width = 260;
			// 
			// searchButton
			// 
			this.searchButton.Location = new System.Drawing.Point(272, 4);
			this.searchButton.Size = new System.Drawing.Size(75, 24);
			this.searchButton.Text = "搜索";
			this.searchButton.Click += new System.EventHandler(this.searchButton_Click);
			// 
			// countLabel
			// 
			this.countLabel.AutoSize = true;
			this.countLabel.Location = new System.Drawing.Point(356, 9);
			// 
			// articleList
			// 
			this.titleColumn.Text = "标题";
			this.titleColumn.Width = 260;
			this.categoryColumn.Text = "分类";
			this.categoryColumn.Width = 120;
			this.timeColumn.Text = "时间";
			this.timeColumn.Width = 140;
			this.articleList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.titleColumn, this.categoryColumn, this.timeColumn });
			this.articleList.Dock = System.Windows.Forms.DockStyle.Top;
			this.articleList.FullRowSelect = true;
			this.articleList.HideSelection = false;
			this.articleList.Height = 220;
			this.articleList.MultiSelect = false;
			this.articleList.View = System.Windows.Forms.View.Details;
			this.articleList.SelectedIndexChanged += new System.EventHandler(this.articleList_SelectedIndexChanged);
			// 
			// htmlBox
			// 
			this.htmlBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.htmlBox.Multiline = true;
			this.htmlBox.ReadOnly = true;
			this.htmlBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			// 
			// MainForm
			// 
			this.AcceptButton = this.searchButton;
			this.ClientSize = new System.Drawing.Size(800, 560);
			this.Controls.Add(this.htmlBox);
			this.Controls.Add(this.articleList);
			this.Controls.Add(this.searchPanel);
			this.Controls.Add(this.categoryTree);
			this.Text = "QuariTix Law";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.searchPanel.ResumeLayout(false);
			this.searchPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion "Constructors"

		#region "Event handlers"

		private void MainForm_Load(object sender, EventArgs e)
		{
			categoryTree.LoadCategory();
		}

		private void categoryTree_NodeClick(object sender, TreeViewEventArgs e)
		{
			CategoryInfo category = e.Node.Tag as CategoryInfo;
			if (category != null)
				ShowArticles(IndexProvider.SearchByCategory(category.ID));
		}

		private void searchButton_Click(object sender, EventArgs e)
		{
			// Blank or whitespace-only input does nothing, so the list and the count label keep
			// what they showed.
			if (searchBox.Text.Trim().Length == 0)
				return;
			int count;
			ShowArticles(IndexProvider.Search(IndexProvider.INDEX_DIR, searchBox.Text.Trim(), PageLength, 1, out count));
			countLabel.Text = string.Format("共找到 {0} 条", count);
		}

		private void articleList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedIndexChanged also fires when the selection is emptied, as when ShowArticles
			// clears Items, so there may be no item to read.
			if (articleList.SelectedItems.Count > 0)
				htmlBox.Text = ((HtmlDoc)articleList.SelectedItems[0].Tag).Html;
		}

		#endregion "Event handlers"

		private void ShowArticles(List<HtmlDoc> articles)
		{
			articleList.BeginUpdate();
			articleList.Items.Clear();
			foreach (HtmlDoc article in articles)
			{
				ListViewItem item = new ListViewItem(new string[] { article.Title, article.CName, article.Time });
				item.Tag = article;
				articleList.Items.Add(item);
			}
			articleList.EndUpdate();
			htmlBox.Text = string.Empty;
		}
	}
}
