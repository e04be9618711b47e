using iText.Kernel.Events;
using iText.Kernel.Pdf;

namespace PDFUtility
{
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
