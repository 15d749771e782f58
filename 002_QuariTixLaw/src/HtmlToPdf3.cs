using System.IO;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.html.simpleparser;
namespace QuariTix.Law {
	public class HtmlToPdf3 {
		public void HTMLToPdf(string path,string fileName) {
			var doc = new Document();
			PdfWriter.GetInstance(doc, new FileStream(fileName, FileMode.OpenOrCreate));
			doc.Open();
			var styles = new StyleSheet();
			var hw = new HtmlWorker(doc);
			hw.Style = styles;
			// Only the first file returned by GetFiles is converted, because the loop breaks after
			// one parse. Text is read in the system's ANSI code page.
			var fs = Directory.GetFiles(path, "*.html");
			foreach (var p in fs) {
				hw.Parse(new StringReader(File.ReadAllText(p, Encoding.Default)));
				break;
			}
			doc.Close();
		}
	}
}
