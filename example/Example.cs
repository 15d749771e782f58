/*
 * Exercises the program from the console in a fixed order. It inserts three categories, then
 * indexes four articles built from them and searches the index. It then converts a folder of HTML
 * to a PDF, and finally writes one system-log entry and lists a page of entries. Each article, and
 * the child category, reads a category's ID only after InsertCategory has run on that category.
 */
using System;
using System.IO;
using Garlebex.Share.Logging;

namespace QuariTix.Law.Example
{
	/// <summary>
	/// Adds categories and articles to the program's law.db and DocIndex, searches them, turns an article into a
	/// PDF and writes a system-log entry.
	/// </summary>
	static class Program
	{
		static void Main()
		{
			#region categories and articles
			CategoryInfo civil = new CategoryInfo { Name = "民法", ParentID = 0 };
			DataProvider.InsertCategory(civil);
			CategoryInfo contract = new CategoryInfo { Name = "合同法", ParentID = civil.ID };
			DataProvider.InsertCategory(contract);
			CategoryInfo criminal = new CategoryInfo { Name = "刑法", ParentID = 0 };
			DataProvider.InsertCategory(criminal);

			HtmlDoc[] articles =
			{
				Article("1", contract, "合同的订立", "当事人订立合同，应当具有相应的民事权利能力和民事行为能力。"),
				Article("2", contract, "合同的效力", "依法成立的合同，自成立时生效。"),
				Article("3", civil, "民事权利", "民事主体的人身权利、财产权利以及其他合法权益受法律保护。"),
				Article("4", criminal, "刑事责任", "故意犯罪，应当负刑事责任。")
			};
			IndexProvider.CreateIndex(IndexProvider.INDEX_DIR);
			foreach (HtmlDoc article in articles)
				IndexProvider.IndexString(IndexProvider.INDEX_DIR, article);
			IndexProvider.Close();
			#endregion

			#region search
			int count;
			foreach (HtmlDoc hit in IndexProvider.Search(IndexProvider.INDEX_DIR, "合同", 10, 1, out count))
				Console.WriteLine("{0} [{1}] {2}", hit.Title, hit.CName, hit.Html);
			Console.WriteLine("合同: {0} hits", count);
			#endregion

			#region PDF
			// The HTML goes under the program's own folder; CreateDirectory makes the folder if
			// needed and leaves it as it is when it already exists.
			string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "html");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "article.html"),
				"<html><body><h1>Contract Law, Article 8</h1><p>A contract established according to law is legally binding on the parties.</p></body></html>");
			string pdf = Path.Combine(folder, "article.pdf");
			// HTMLToPdf gets the folder holding article.html and the output path; if no PDF was
			// written, FileInfo.Length on the next line throws FileNotFoundException.
			new HtmlToPdf().HTMLToPdf(folder, pdf);
			Console.WriteLine("PDF: {0} ({1} bytes)", pdf, new FileInfo(pdf).Length);
			#endregion

			#region system log
			SystemLogProvider log = SystemLogProvider.Instance;
			log.InsertSystemLog(new SystemLog
			{
				Source = "Example", Type = SystemLogType.Information, Time = DateTime.Now,
				MachineName = Environment.MachineName, Category = "Index", Content = "Indexed " + articles.Length + " articles."
			});
			int rowCount;
			foreach (SystemLog entry in log.GetSystemLogs(DateTime.Now, 1, 20, true, out rowCount))
				Console.WriteLine("log #{0} {1:yyyy-MM-dd HH:mm:ss} {2} {3}: {4}", entry.ID, entry.Time, entry.Type, entry.Source, entry.Content);
			Console.WriteLine("{0} log entries today", rowCount);
			#endregion
		}

		/// <summary>
		/// Builds an article that is not yet indexed. Keywords repeats the title, Time is today's
		/// date as yyyy-MM-dd, and CID copies category.ID at call time, so the category must
		/// already have been inserted.
		/// </summary>
		static HtmlDoc Article(string id, CategoryInfo category, string title, string body)
		{
			return new HtmlDoc
			{
				ID = id, CID = category.ID, Title = title, Time = DateTime.Now.ToString("yyyy-MM-dd"),
				Keywords = title, BackgroundImage = string.Empty, BodyHtml = body
			};
		}
	}
}
