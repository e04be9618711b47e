// Stand-in for OpenXmlPowerTools: WmlToHtmlConverter and the helpers MergeWord calls, written from that caller
// on DocumentFormat.OpenXml. The body's paragraphs (the text of their runs), tables and pictures become XHTML;
// each picture's image part is handed to settings.ImageHandler, whose answer stands in the body.
using System;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlPowerTools
{
    public class ImageInfo
    {
        public Bitmap Bitmap;
        public XAttribute ImgStyleAttribute;
        public string ContentType;
        public string AltText;
    }

    public class WmlToHtmlConverterSettings
    {
        public string PageTitle;
        public string CssClassPrefix;
        public bool FabricateCssClasses;
        public string AdditionalCss;
        public bool RestrictToSupportedLanguages;
        public bool RestrictToSupportedNumberingFormats;
        public Func<ImageInfo, XElement> ImageHandler;
    }

    public static class Xhtml
    {
        static readonly XNamespace xhtml = "http://www.w3.org/1999/xhtml";
        public static readonly XName img = xhtml + "img";
    }

    public static class NoNamespace
    {
        public static readonly XName src = "src";
        public static readonly XName alt = "alt";
    }

    public static class DC
    {
        static readonly XNamespace dc = "http://purl.org/dc/elements/1.1/";
        public static readonly XName title = dc + "title";
    }

    public static class PtOpenXmlExtensions
    {
        public static XDocument GetXDocument(this OpenXmlPart part)
        {
            // This stub loads a new XDocument from the part's stream on every call.
            // OpenXmlPowerTools caches the XDocument on the part, so two calls there return the
            // same object and share its edits.
            using (var stream = part.GetStream())
                return XDocument.Load(stream);
        }
    }

    public static class WmlToHtmlConverter
    {
        static readonly XNamespace x = "http://www.w3.org/1999/xhtml";
        const double EmuPerInch = 914400;

        public static XElement ConvertToHtml(WordprocessingDocument wordDoc, WmlToHtmlConverterSettings htmlConverterSettings)
        {
            var main = wordDoc.MainDocumentPart;
            // Only PageTitle, AdditionalCss and ImageHandler are read here; the CSS-class and
            // restriction settings have no effect. OpenXmlPowerTools, by contrast, also builds CSS
            // from the document's styles.
            return new XElement(x + "html",
                new XElement(x + "head",
                    new XElement(x + "meta", new XAttribute("charset", "UTF-8")),
                    new XElement(x + "title", htmlConverterSettings.PageTitle),
                    new XElement(x + "style", htmlConverterSettings.AdditionalCss)),
                new XElement(x + "body", main.Document.Body.Elements().Select(e => Block(e, main, htmlConverterSettings))));
        }

        static XElement Block(OpenXmlElement element, MainDocumentPart main, WmlToHtmlConverterSettings settings)
        {
            if (element is W.Table table)
                return new XElement(x + "table", table.Elements<W.TableRow>().Select(row =>
                    new XElement(x + "tr", row.Elements<W.TableCell>().Select(cell =>
                        new XElement(x + "td", cell.Elements<W.Paragraph>().Select(p => Block(p, main, settings)))))));
            if (!(element is W.Paragraph paragraph))
                return null;
            var style = paragraph.ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? "";
            var name = style.StartsWith("Heading") && style.Length == 8 && char.IsDigit(style[7]) ? "h" + style[7] : "p";
            return new XElement(x + name, paragraph.Descendants().Select(e =>
                e is W.Text text ? new XText(text.Text) : e is W.Drawing drawing ? (object)Picture(drawing, main, settings) : null));
        }

        static XElement Picture(W.Drawing drawing, MainDocumentPart main, WmlToHtmlConverterSettings settings)
        {
            var blip = drawing.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().FirstOrDefault();
            if (blip?.Embed == null || !(main.GetPartById(blip.Embed.Value) is ImagePart part))
                return null;
            var extent = drawing.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().FirstOrDefault();
            var properties = drawing.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().FirstOrDefault();
            using (var stream = part.GetStream())
            using (var bitmap = new Bitmap(stream))
                return settings.ImageHandler(new ImageInfo
                {
                    Bitmap = bitmap,
                    ContentType = part.ContentType,
                    AltText = properties?.Description?.Value,
                    ImgStyleAttribute = extent == null ? null : new XAttribute("style", FormattableString.Invariant(
                        $"width: {extent.Cx / EmuPerInch:0.###}in; height: {extent.Cy / EmuPerInch:0.###}in")),
                });
        }
    }
}
