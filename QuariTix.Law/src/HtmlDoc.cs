namespace QuariTix.Law
{
	/// <summary>
	/// An article of the full-text index; CName is its category's name and Html what is shown of it.
	/// </summary>
	public class HtmlDoc
	{
		public string ID { get; set; }
		public int CID { get; set; }
		public string CName { get; set; }
		public string Title { get; set; }
		public string Time { get; set; }
		public string Keywords { get; set; }
		public string BackgroundImage { get; set; }
		public string BodyHtml { get; set; }
		public string Html { get; set; }
	}
}
