namespace QuariTix.Law
{
	/// <summary>
	/// A row of table Category; ParentID 0 is the top level.
	/// </summary>
	public class CategoryInfo
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public int ParentID { get; set; }
	}
}
