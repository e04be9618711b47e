/*
 * Holds a page's name and number in settable properties; the class itself performs no PDF work.
 */
using iText.Kernel.Events;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.IO.Image;

namespace PDFUtility
{
    public class PDFPage
    {
        public string PageName { get; set; }
        /// <summary>
        /// Any integer is accepted, including zero or negatives, since no range is checked.
        /// </summary>
        public int PageNo { get; set; }

        public PDFPage()
        {
        }
    }
   

}
