/*
 * Event data carrying one CategoryInfo, fixed at construction and exposed read-only.
 */
using System;
namespace QuariTix.Law
{
	public class SelectedCategoryEventArgs:EventArgs
	{
		private readonly CategoryInfo info;
		
		public SelectedCategoryEventArgs(CategoryInfo info)
		{
			this.info = info;
		}

		public CategoryInfo CategoryInfo
		{ 
			get
			{
				return info;
			}
		}	
	}
}
