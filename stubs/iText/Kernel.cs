// Stand-in for the iText 7 kernel (iText.Kernel.Pdf, .Utils, .Events, .Geom): only the members that
// PDFUtility calls, written from those callers. Reading, copying and writing pages is handed on to PDFsharp.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iText.Kernel.Events;
using iText.Kernel.Geom;
using Sharp = PdfSharp.Pdf;

namespace iText.Kernel.Pdf
{
    public class PdfReader
    {
        internal readonly string Path;
        public PdfReader(string filename) { Path = filename; }
        public void Close() { }
    }

    public class WriterProperties
    {
        internal int CompressionLevel = -1;
        public WriterProperties SetCompressionLevel(int compressionLevel) { CompressionLevel = compressionLevel; return this; }
    }

    public class PdfWriter
    {
        internal readonly string Path;
        internal readonly Stream Stream;
        internal readonly WriterProperties Properties;
        public PdfWriter(string filename) : this(filename, new WriterProperties()) { }
        public PdfWriter(string filename, WriterProperties properties) { Path = filename; Properties = properties; }
        internal PdfWriter(Stream stream) { Stream = stream; Properties = new WriterProperties(); }
    }

    public class PdfNumber
    {
        readonly int value;
        public PdfNumber(int value) { this.value = value; }
        public int IntValue() => value;
    }

    /// <summary>A document read from a file (PdfReader) or written to one when closed (PdfWriter).</summary>
    public class PdfDocument
    {
        internal readonly Sharp.PdfDocument Doc;
        internal PageSize DefaultPageSize = PageSize.A4;
        readonly PdfWriter writer;
        readonly List<IEventHandler> startPageHandlers = new List<IEventHandler>();
        bool closed;

        public PdfDocument(PdfReader reader)
        {
            Doc = Sharp.IO.PdfReader.Open(reader.Path, Sharp.IO.PdfDocumentOpenMode.Import);
        }

        public PdfDocument(PdfWriter writer)
        {
            this.writer = writer;
            Doc = new Sharp.PdfDocument();
            if (writer.Properties.CompressionLevel > 0)
                Doc.Options.FlateEncodeMode = writer.Properties.CompressionLevel >= 9
                    ? Sharp.PdfFlateEncodeMode.BestCompression : Sharp.PdfFlateEncodeMode.Default;
        }

        public int GetNumberOfPages() => Doc.PageCount;

        public PdfPage GetPage(int pageNum) => new PdfPage(Doc.Pages[pageNum - 1]);

        public PdfPage AddNewPage() => AddNewPage(DefaultPageSize);

        public PdfPage AddNewPage(PageSize pageSize)
        {
            var sharpPage = Doc.AddPage();
            sharpPage.MediaBox = new Sharp.PdfRectangle(new PdfSharp.Drawing.XPoint(0, 0),
                new PdfSharp.Drawing.XPoint(pageSize.GetWidth(), pageSize.GetHeight()));
            var page = new PdfPage(sharpPage);
            foreach (var handler in startPageHandlers)
                handler.HandleEvent(new PdfDocumentEvent(page));
            return page;
        }

        public void AddEventHandler(string type, IEventHandler handler)
        {
            if (type == PdfDocumentEvent.START_PAGE)
                startPageHandlers.Add(handler);
        }

        /// <summary>Copies the pages, in list order, to the end of toDocument; each keeps its rotation.</summary>
        public void CopyPagesTo(IList<int> pagesToCopy, PdfDocument toDocument)
        {
            foreach (int pageNum in pagesToCopy)
            {
                var source = Doc.Pages[pageNum - 1];
                toDocument.Doc.AddPage(source).Rotate = source.Rotate;
            }
        }

        /// <summary>Writes a written document to its file or stream; a second call does nothing.</summary>
        public void Close()
        {
            if (closed) return;
            closed = true;
            if (writer == null) Doc.Dispose();
            else if (writer.Stream != null) Doc.Save(writer.Stream, false);
            else Doc.Save(writer.Path);
        }
    }

    public class PdfPage
    {
        internal readonly Sharp.PdfPage Page;
        internal PdfPage(Sharp.PdfPage page) { Page = page; }

        public int GetRotation() => Page.Rotate;

        public void SetRotation(int degrees) { Page.Rotate = degrees % 360; }

        /// <summary>A copy of this page for toDocument; it is not added to toDocument's pages.</summary>
        public PdfPage CopyTo(PdfDocument toDocument) => new PdfPage(Page);
    }
}

namespace iText.Kernel.Events
{
    public class Event { }

    public interface IEventHandler
    {
        void HandleEvent(Event currentEvent);
    }

    public class PdfDocumentEvent : Event
    {
        public const string START_PAGE = "StartPdfPage";
        readonly iText.Kernel.Pdf.PdfPage page;
        internal PdfDocumentEvent(iText.Kernel.Pdf.PdfPage page) { this.page = page; }
        public iText.Kernel.Pdf.PdfPage GetPage() => page;
    }
}

namespace iText.Kernel.Utils
{
    using iText.Kernel.Pdf;

    /// <summary>Appends pages of source documents to a destination document, in order.</summary>
    public class PdfMerger
    {
        readonly PdfDocument destination;
        bool closeSourceDocuments;
        public PdfMerger(PdfDocument pdfDocument) { destination = pdfDocument; }

        public PdfMerger SetCloseSourceDocuments(bool closeSourceDocuments)
        {
            this.closeSourceDocuments = closeSourceDocuments;
            return this;
        }

        public PdfMerger Merge(PdfDocument from, int fromPage, int toPage) =>
            Merge(from, Enumerable.Range(fromPage, toPage - fromPage + 1).ToList());

        public PdfMerger Merge(PdfDocument from, IList<int> pages)
        {
            from.CopyPagesTo(pages, destination);
            if (closeSourceDocuments) from.Close();
            return this;
        }

        /// <summary>Closes, and so writes, the destination document.</summary>
        public void Close() => destination.Close();
    }
}

namespace iText.Kernel.Geom
{
    /// <summary>A page size in points; mutable, as the shared LEGAL and A4 are in the library it stands in for.</summary>
    public class PageSize
    {
        public static readonly PageSize A4 = new PageSize(595, 842);
        public static readonly PageSize LEGAL = new PageSize(612, 1008);
        float width, height;
        public PageSize(float width, float height) { this.width = width; this.height = height; }
        public float GetWidth() => width;
        public float GetHeight() => height;
        public void SetWidth(float width) { this.width = width; }
        public void SetHeight(float height) { this.height = height; }
        public PageSize Rotate() => new PageSize(height, width);
    }
}
