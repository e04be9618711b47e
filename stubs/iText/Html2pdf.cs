// Stand-in for iText pdfHTML (iText.Html2pdf): the members MergeWord calls. The XHTML body is laid out through
// the layout stand-in: paragraphs and headings as Paragraph, tables as Table, images with a data: URI as Image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using iText.IO.Image;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;

namespace iText.Html2pdf
{
    public class ConverterProperties { }

    public static class HtmlConverter
    {
        static readonly string[] Blocks = { "p", "h1", "h2", "h3", "h4", "h5", "h6", "div", "table", "img", "ul", "ol", "li" };

        /// <summary>Writes html as a PDF into pdfStream, then closes the stream.</summary>
        public static void ConvertToPdf(string html, Stream pdfStream, ConverterProperties converterProperties)
        {
            // This stub parses the input as XML, so markup that is not well-formed throws, whereas
            // pdfHTML parses it as HTML. converterProperties and any CSS are ignored.
            var body = XDocument.Parse(html).Descendants().First(e => e.Name.LocalName == "body");
            var document = new Document(new PdfDocument(new PdfWriter(pdfStream)));
            foreach (var element in Elements(body))
                document.Add(element);
            document.Close();
            pdfStream.Close();
        }

        static IEnumerable<BlockElement> Elements(XElement parent)
        {
            foreach (var e in parent.Elements())
            {
                var name = e.Name.LocalName;
                if (name == "table")
                    yield return Table(e);
                else if (name == "img")
                {
                    var image = Image(e);
                    if (image != null) yield return image;
                }
                else if (e.Elements().Any(c => Blocks.Contains(c.Name.LocalName)))
                    foreach (var inner in Elements(e)) yield return inner;
                else
                    yield return Paragraph(e);
            }
        }

        static Paragraph Paragraph(XElement e)
        {
            var paragraph = new Paragraph();
            var name = e.Name.LocalName;
            if (name.Length == 2 && name[0] == 'h' && char.IsDigit(name[1]))
                paragraph.SetFontSize(26 - 3 * (name[1] - '0'));
            foreach (var node in e.DescendantNodes())
            {
                if (node is XText text) paragraph.Add(text.Value);
                else if (node is XElement img && img.Name.LocalName == "img" && Image(img) is Image image) paragraph.Add(image);
            }
            return paragraph;
        }

        static Image Image(XElement img)
        {
            var src = (string)img.Attribute("src") ?? "";
            int comma = src.IndexOf(',');
            // Only a data: URI gives an image here; any other src is dropped, whereas pdfHTML
            // loads it as a resource.
            if (!src.StartsWith("data:") || comma < 0) return null;
            return new Image(ImageDataFactory.Create(Convert.FromBase64String(src.Substring(comma + 1).Trim())));
        }

        static Table Table(XElement e)
        {
            var rows = e.Descendants().Where(r => r.Name.LocalName == "tr").ToList();
            var cells = rows.Select(r => r.Elements().Where(c => c.Name.LocalName == "td" || c.Name.LocalName == "th").ToList()).ToList();
            var table = new Table(Math.Max(1, cells.Max(r => r.Count)));
            foreach (var cell in cells.SelectMany(r => r))
            {
                var tableCell = new Cell();
                foreach (var inner in cell.Elements().Any() ? Elements(cell) : new[] { Paragraph(cell) })
                    tableCell.Add(inner);
                table.AddCell(tableCell);
            }
            return table;
        }
    }
}
