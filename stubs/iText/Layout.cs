// Stand-in for iText 7 layout (iText.Layout, .Element, .Properties) and io (iText.IO.Image): only the members
// that PDFUtility calls, written from those callers. Elements flow top to bottom inside 36 pt margins, an element
// that does not fit on the rest of a page goes on a new page; drawing is handed on to PDFsharp, text is set in
// the DejaVu fonts of fonts-dejavu-core.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using iText.IO.Image;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout.Element;
using iText.Layout.Properties;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace iText.Layout.Properties
{
    public enum HorizontalAlignment { LEFT, CENTER, RIGHT }
    public enum VerticalAlignment { TOP, MIDDLE, BOTTOM }
    public enum TextAlignment { LEFT, CENTER, RIGHT }
    public enum AreaBreakType { NEXT_PAGE, LAST_PAGE }

    public class UnitValue
    {
        internal readonly float Percent;
        UnitValue(float percent) { Percent = percent; }
        public static UnitValue CreatePercentValue(float value) => new UnitValue(value);
    }
}

namespace iText.IO.Image
{
    /// <summary>An image in a format PDFsharp takes: JPEG as it is, any other format System.Drawing reads as PNG.</summary>
    public class ImageData
    {
        internal readonly byte[] Bytes;
        internal readonly int Width, Height;

        internal ImageData(byte[] bytes)
        {
            using (var image = System.Drawing.Image.FromStream(new MemoryStream(bytes)))
            {
                Width = image.Width;
                Height = image.Height;
                if (image.RawFormat.Equals(ImageFormat.Jpeg))
                    Bytes = bytes;
                else
                {
                    var png = new MemoryStream();
                    image.Save(png, ImageFormat.Png);
                    Bytes = png.ToArray();
                }
            }
        }
    }

    public static class ImageDataFactory
    {
        public static ImageData Create(string filename) => new ImageData(File.ReadAllBytes(filename));
        public static ImageData Create(byte[] bytes) => new ImageData(bytes);
    }
}

namespace iText.Layout
{
    /// <summary>Resolves every font to DejaVu Sans: PDFsharp finds no fonts on Linux by itself.</summary>
    static class Fonts
    {
        class DejaVuResolver : IFontResolver
        {
            const string Path = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
            /// <summary>
            /// Every family, including bold and italic requests, resolves to this one regular face,
            /// so this stub never renders bold or italic text.
            /// </summary>
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new FontResolverInfo(Path);
            public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);
        }

        static readonly XGraphics measure;

        static Fonts()
        {
            GlobalFontSettings.FontResolver = new DejaVuResolver();
            measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        internal static XFont Get(double size) => new XFont("DejaVu Sans", size);
        internal static double Width(string text, XFont font) => measure.MeasureString(text, font).Width;
    }

    public class Style
    {
        internal HorizontalAlignment? Horizontal;
        internal VerticalAlignment? Vertical;
        public Style SetVerticalAlignment(VerticalAlignment? alignment) { Vertical = alignment; return this; }
        public Style SetHorizontalAlignment(HorizontalAlignment? alignment) { Horizontal = alignment; return this; }
    }

    /// <summary>Lays elements out on the pages of a PdfDocument, starting at its first page; Close() closes it.</summary>
    public class Document
    {
        const double Margin = 36;
        readonly PdfDocument pdf;
        int pageNumber;
        double y;
        XGraphics graphics;

        public Document(PdfDocument pdfDoc) : this(pdfDoc, pdfDoc.DefaultPageSize) { }

        public Document(PdfDocument pdfDoc, PageSize pageSize)
        {
            pdf = pdfDoc;
            pdf.DefaultPageSize = pageSize;
        }

        PdfSharp.Pdf.PdfPage Page => pdf.Doc.Pages[pageNumber - 1];
        double Bottom => Page.Height.Point - Margin;

        void GoTo(int number, PageSize size = null)
        {
            graphics?.Dispose();
            graphics = null;
            while (pdf.GetNumberOfPages() < number)
                pdf.AddNewPage(size ?? pdf.DefaultPageSize);
            pageNumber = number;
            y = Margin;
        }

        public Document Add(AreaBreak areaBreak)
        {
            if (areaBreak.Type == AreaBreakType.LAST_PAGE)
                GoTo(pdf.GetNumberOfPages());
            else
            {
                if (pageNumber == 0) GoTo(1);
                GoTo(pageNumber + 1, areaBreak.Size);
            }
            return this;
        }

        public Document Add(BlockElement element)
        {
            if (pageNumber == 0) GoTo(1);
            var boxes = element.Layout(Page.Width.Point - 2 * Margin, Page.Height.Point - 2 * Margin);
            // An element that does not fit the rest of the page moves to a new page whole, whereas
            // iText fills the rest of the page and splits the element. Here an element's lines are
            // split across pages only when the element is taller than the space left on the page
            // it moved to.
            if (y + boxes.Sum(b => b.Height) > Bottom && y > Margin)
                GoTo(pageNumber + 1);
            foreach (var box in boxes)
            {
                if (y + box.Height > Bottom && y > Margin)
                    GoTo(pageNumber + 1);
                if (box.Middle)
                    y += Math.Max(0, (Bottom - y - box.Height) / 2);
                box.Draw(graphics ?? (graphics = XGraphics.FromPdfPage(Page)), Margin, y);
                y += box.Height;
            }
            return this;
        }

        public void Close()
        {
            graphics?.Dispose();
            pdf.Close();
        }
    }
}

namespace iText.Layout.Element
{
    /// <summary>A part of a laid-out element that stays on one page: its height and how it is drawn at (x, top).</summary>
    class Box
    {
        internal double Height;
        internal bool Middle;
        internal Action<XGraphics, double, double> Draw;
    }

    public abstract class BlockElement
    {
        internal HorizontalAlignment Alignment = HorizontalAlignment.LEFT;
        internal abstract List<Box> Layout(double width, double height);

        internal double Offset(double width, double used) =>
            Alignment == HorizontalAlignment.CENTER ? (width - used) / 2 : Alignment == HorizontalAlignment.RIGHT ? width - used : 0;
    }

    public class AreaBreak
    {
        internal readonly AreaBreakType Type;
        internal readonly PageSize Size;
        public AreaBreak(AreaBreakType areaBreakType) { Type = areaBreakType; }
        public AreaBreak(PageSize pageSize) { Type = AreaBreakType.NEXT_PAGE; Size = pageSize; }
    }

    /// <summary>An image, its pixels taken as points; scaled down to fit the area it is laid out in.</summary>
    public class Image : BlockElement
    {
        readonly ImageData data;
        float? width, height;
        double angle;
        VerticalAlignment vertical = VerticalAlignment.TOP;

        public Image(ImageData img) { data = img; }
        public float GetImageWidth() => data.Width;
        public float GetImageHeight() => data.Height;
        public Image SetWidth(float width) { this.width = width; return this; }
        public Image SetHeight(float height) { this.height = height; return this; }
        public Image SetRotationAngle(double radAngle) { angle = radAngle; return this; }
        public Image SetHorizontalAlignment(HorizontalAlignment? alignment) { Alignment = alignment ?? HorizontalAlignment.LEFT; return this; }

        public Image AddStyle(Style style)
        {
            Alignment = style.Horizontal ?? Alignment;
            vertical = style.Vertical ?? vertical;
            return this;
        }

        internal override List<Box> Layout(double areaWidth, double areaHeight)
        {
            double w = width ?? data.Width, h = height ?? data.Height;
            // This stub shrinks an oversized image to fit the area. iText keeps the set size and,
            // if the image is larger than the page, places it anyway so that it overflows.
            double scale = Math.Min(1, Math.Min(areaWidth / w, areaHeight / h));
            w *= scale;
            h *= scale;
            double dx = Offset(areaWidth, w);
            return new List<Box> { new Box { Height = h, Middle = vertical == VerticalAlignment.MIDDLE, Draw = (g, x, y) =>
            {
                var state = g.Save();
                // The box keeps the unrotated height, so a rotated image can overlap whatever
                // follows it. iText instead makes room for the rotated bounds.
                g.RotateAtTransform(-angle * 180 / Math.PI, new XPoint(x + dx + w / 2, y + h / 2));
                g.DrawImage(XImage.FromStream(new MemoryStream(data.Bytes)), x + dx, y, w, h);
                g.Restore(state);
            } } };
        }
    }

    /// <summary>Text, 12 pt unless set, wrapped at the width it is laid out in; images stand on lines of their own.</summary>
    public class Paragraph : BlockElement
    {
        readonly List<object> parts = new List<object>();
        float fontSize = 12;
        TextAlignment? textAlignment;

        public Paragraph() { }
        public Paragraph(string text) { parts.Add(text); }
        public Paragraph Add(string text) { parts.Add(text); return this; }
        public Paragraph Add(Image image) { parts.Add(image); return this; }
        public Paragraph SetFontSize(float fontSize) { this.fontSize = fontSize; return this; }
        public Paragraph SetHorizontalAlignment(HorizontalAlignment? alignment) { Alignment = alignment ?? HorizontalAlignment.LEFT; return this; }
        public Paragraph SetTextAlignment(TextAlignment? alignment) { textAlignment = alignment; return this; }

        internal override List<Box> Layout(double width, double height) => Layout(width, height, TextAlignment.LEFT);

        internal List<Box> Layout(double width, double height, TextAlignment inherited)
        {
            var boxes = new List<Box>();
            var text = "";
            foreach (var part in parts.Append(null))
            {
                if (part is string s) { text += s; continue; }
                if (text != "") boxes.AddRange(Lines(text, width, textAlignment ?? inherited));
                text = "";
                if (part is Image image) boxes.AddRange(image.Layout(width, height));
            }
            return boxes;
        }

        IEnumerable<Box> Lines(string text, double width, TextAlignment alignment)
        {
            var font = Fonts.Get(fontSize);
            foreach (var paragraph in text.Replace("\r", "").Split('\n'))
            {
                var line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    var longer = line == "" ? word : line + " " + word;
                    // A single word wider than the line is never broken and runs past the margin,
                    // whereas iText splits such a word.
                    if (line != "" && Fonts.Width(longer, font) > width)
                    {
                        yield return Line(line, font, width, alignment);
                        line = word;
                    }
                    else line = longer;
                }
                yield return Line(line, font, width, alignment);
            }
        }

        static Box Line(string line, XFont font, double width, TextAlignment alignment)
        {
            double used = Fonts.Width(line, font);
            double dx = alignment == TextAlignment.CENTER ? (width - used) / 2 : alignment == TextAlignment.RIGHT ? width - used : 0;
            return new Box { Height = font.GetHeight(), Draw = (g, x, y) =>
            {
                if (line != "") g.DrawString(line, font, XBrushes.Black, x + dx, y, XStringFormats.TopLeft);
            } };
        }
    }

    public class Cell
    {
        readonly List<BlockElement> content = new List<BlockElement>();
        internal double Padding = 2;
        HorizontalAlignment alignment = HorizontalAlignment.LEFT;

        public Cell Add(BlockElement element) { content.Add(element); return this; }
        public Cell SetPadding(float padding) { Padding = padding; return this; }
        public Cell SetHorizontalAlignment(HorizontalAlignment? alignment) { this.alignment = alignment ?? HorizontalAlignment.LEFT; return this; }

        /// <summary>The cell's content inside its padding; paragraphs follow the cell's alignment.</summary>
        internal List<Box> Layout(double width, double height)
        {
            var inherited = alignment == HorizontalAlignment.CENTER ? TextAlignment.CENTER
                : alignment == HorizontalAlignment.RIGHT ? TextAlignment.RIGHT : TextAlignment.LEFT;
            return content.SelectMany(e => e is Paragraph p ? p.Layout(width - 2 * Padding, height, inherited)
                : e.Layout(width - 2 * Padding, height)).ToList();
        }
    }

    /// <summary>Cells fill the rows left to right, each with a border; a row stays on one page.</summary>
    public class Table : BlockElement
    {
        readonly int columns;
        readonly List<Cell> cells = new List<Cell>();
        float percent = 100;

        public Table(int numColumns) { columns = numColumns; }
        public Table SetWidth(UnitValue width) { percent = width.Percent; return this; }
        public Table AddCell(Cell cell) { cells.Add(cell); return this; }

        internal override List<Box> Layout(double areaWidth, double areaHeight)
        {
            double width = areaWidth * percent / 100, columnWidth = width / columns, dx = Offset(areaWidth, width);
            var pen = new XPen(XColors.Black, 0.5);
            var rows = new List<Box>();
            for (int start = 0; start < cells.Count; start += columns)
            {
                var row = cells.Skip(start).Take(columns).ToList();
                var laid = row.Select(c => c.Layout(columnWidth, areaHeight)).ToList();
                // A row taller than a page is drawn past the page's bottom, whereas iText splits
                // the row across pages.
                double height = row.Select((c, i) => laid[i].Sum(b => b.Height) + 2 * c.Padding).Max();
                rows.Add(new Box { Height = height, Draw = (g, x, y) =>
                {
                    for (int i = 0; i < row.Count; i++)
                    {
                        double cx = x + dx + i * columnWidth, cy = y + row[i].Padding;
                        g.DrawRectangle(pen, cx, y, columnWidth, height);
                        foreach (var box in laid[i])
                        {
                            box.Draw(g, cx + row[i].Padding, cy);
                            cy += box.Height;
                        }
                    }
                } });
            }
            return rows;
        }
    }
}
