using iTextSharp.text.pdf;

namespace QuariTix.Law
{
    /// <summary>
    /// The constructor does nothing; HTMLToPdf in HtmlToPdf.cs does the work.
    /// </summary>
    public partial class HtmlToPdf
    {
        public HtmlToPdf()
        {
        }
    }
}
