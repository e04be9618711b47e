using iText.Kernel.Events;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.IO.Image;

namespace PDFUtility
{
    /// <summary>
    /// Plain data holder; properties stay null and 0 until the caller sets them.
    /// </summary>
    public class PDFPage
    {
        public string PageName { get; set; }
        public int PageNo { get; set; }

        public PDFPage()
        {
        }
    }

    /// <summary>
    /// Puts the orientation given to SetOrientation on each page that the document starts.
    /// </summary>
    public class PageOrientationsEventHandler : IEventHandler
    {
        private PdfNumber orientation = new PdfNumber(0);

        public void SetOrientation(PdfNumber orientation)
        {
            this.orientation = orientation;
        }

        public void HandleEvent(Event currentEvent)
        {
            PdfDocumentEvent docEvent = (PdfDocumentEvent)currentEvent;
            docEvent.GetPage().SetRotation(orientation.IntValue());
        }
    }
}
