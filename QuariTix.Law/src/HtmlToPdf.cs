/*
 * Writes a PDF to fileName, created or overwritten, from one HTML file in the folder path, read in
 * the system default encoding and parsed with an empty style sheet.
 */
using System.IO;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.html.simpleparser;
namespace QuariTix.Law {
	public partial class HtmlToPdf {
		public void HTMLToPdf(string path,string fileName) {
			var doc = new Document();
			var output = new FileStream(fileName, FileMode.Create);
			PdfWriter.GetInstance(doc, output);
			doc.Open();
			try {
				var styles = new StyleSheet();
				var hw = new HtmlWorker(doc);
				hw.Style = styles;
				var fs = Directory.GetFiles(path, "*.html");
				foreach (var p in fs) {
					hw.Parse(new StringReader(File.ReadAllText(p, Encoding.Default)));
					// Only the first file that GetFiles returns is parsed.
					break;
				}
				doc.Close();
			} finally {
				// doc.Close closes the file; this releases it too when reading or parsing fails.
				output.Close();
			}
		}
	}
}
