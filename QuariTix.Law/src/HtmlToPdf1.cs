using iTextSharp.text.pdf;

namespace QuariTix.Law
{
    /// <summary>
    /// This class has no members, and its constructor does nothing.
    /// </summary>
    public class HtmlToPdf1
    {
        public HtmlToPdf1()
        {
        }
    }
}
