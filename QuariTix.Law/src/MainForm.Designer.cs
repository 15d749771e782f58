namespace QuariTix.Law
{
	partial class MainForm
	{
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private CategoryTreeView categoryTree;
		private System.Windows.Forms.Panel searchPanel;
		private System.Windows.Forms.TextBox searchBox;
		private System.Windows.Forms.Button searchButton;
		private System.Windows.Forms.Label countLabel;
		private System.Windows.Forms.ListView articleList;
		private System.Windows.Forms.ColumnHeader titleColumn;
		private System.Windows.Forms.ColumnHeader categoryColumn;
		private System.Windows.Forms.ColumnHeader timeColumn;
		private System.Windows.Forms.TextBox htmlBox;
	}
}
