namespace QuariTix.Law
{
	partial class CategoryTreeView
	{
		/// <summary> 
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		private System.Windows.Forms.ImageList nodeImages;
	}
}
