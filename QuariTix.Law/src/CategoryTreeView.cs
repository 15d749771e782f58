/*
 * Shows a category hierarchy as a tree whose nodes carry CategoryInfo tags. LoadCategory rebuilds
 * the tree from DataProvider, recursing down from parent ID 0, then selects the first root. Every
 * selection change other than an expand or collapse is passed on as NodeClick. SelectCategory
 * finds a node by ID and selects it, which reaches NodeClick through OnAfterSelect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Garlebex.Share.Controls;
using System.Drawing;
using System.ComponentModel;

namespace QuariTix.Law
{
	public partial class CategoryTreeView : TreeView
	{
		
		#region Components

		public event TreeViewEventHandler NodeClick;
		
		#endregion Components

		#region "Constructors"

		public CategoryTreeView()
		{
			// 该调用是设计器所必需的。
			InitializeComponent();
			ShowPlusMinus = true;
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CategoryTreeView));
			this.nodeImages = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// nodeImages
			// 
			this.nodeImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("nodeImages.ImageStream")));
			this.nodeImages.TransparentColor = System.Drawing.Color.Transparent;
			this.nodeImages.Images.SetKeyName(0, "ClosedFolder.png");
			this.nodeImages.Images.SetKeyName(1, "OpenedFolder.png");
			this.nodeImages.Images.SetKeyName(2, "ClosedBook.png");
			this.nodeImages.Images.SetKeyName(3, "OpenedBook.png");
			this.nodeImages.Images.SetKeyName(4, "File.png");
			// 
			// CategoryTreeView
			// 
			this.ImageIndex = 0;
			this.ImageList = this.nodeImages;
			this.ItemHeight = 20;
			this.SelectedImageIndex = 0;
			this.ResumeLayout(false);

		}
		
		#endregion "Constructors"

		
		#region "Properties"

		public CategoryInfo SelectedCategory
		{
			get
			{
				try
				{
					// Null when nothing is selected or the node's Tag is not a CategoryInfo.
					return SelectedNode == null ? null : SelectedNode.Tag as CategoryInfo;
				}
				catch
				{
					return null;
				}
			}
		}
		
		#endregion "Properties"


		#region "Methods"

		public void LoadCategory()
		{
			Nodes.Clear();
			// Parent ID 0 yields the top-level categories; each added node then makes one more
			// DataProvider call for its children.
			List <CategoryInfo > items = DataProvider.GetCategories(0);
			foreach (CategoryInfo item in items)
			{
				AddCategory(null, item);
			}
			ExpandAll();
			// Selecting the first root raises AfterSelect, so NodeClick fires once per load when
			// the tree is not empty.
			if (Nodes.Count > 0)
				SelectedNode = Nodes[0];
		}
		private void AddCategory(TreeNode node, CategoryInfo item)
		{
			string strID = item.ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
			TreeNode thisNode = (node == null) ? Nodes.Add(strID, item.Name) :
				node.Nodes.Add(strID, item.Name);
			thisNode.Tag = item;
			thisNode.ImageIndex = 2;
			List<CategoryInfo> items = DataProvider.GetCategories(item .ID);
			foreach (CategoryInfo item2 in items)
			{
				AddCategory(thisNode, item2);
			}
		}
		
        public void SelectCategory(int id)
        {
            // Reselecting the current category is skipped so NodeClick is not raised again.
            if (SelectedCategory != null && SelectedCategory.ID == id)
                return;
            TreeNode node = FindTreeNode(Nodes, id);
            // An unknown id clears the selection and raises nothing; setting a node raises
            // NodeClick once, via OnAfterSelect.
            this.SelectedNode = node;
        }
		
        private void OnNodeClick(TreeViewEventArgs e)
        {
            if (e.Node == null)
                return;
            if (NodeClick != null)
                NodeClick(this, e);
		}

		
		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);
			if (e.Action == TreeViewAction.Expand)
				return;
			if (e.Action == TreeViewAction.Collapse)
				return;
			if (NodeClick != null) NodeClick(this, e);
		}
		
		/// <summary>
		/// Depth-first in pre-order: returns the first node whose tag ID matches, else null; a Tag
		/// that is not a CategoryInfo makes the cast throw.
		/// </summary>
		private TreeNode FindTreeNode(TreeNodeCollection nodes, int findId)
		{
			TreeNode findNode = null;
			foreach (TreeNode node in nodes)
			{
				CategoryInfo item = (CategoryInfo)node.Tag;
				findNode = (item.ID == findId) ? node : FindTreeNode(node.Nodes, findId);
				if (findNode != null)
				{
					break;
				}
			}
			return findNode;
		}
		#endregion "Methods"
	}
}
