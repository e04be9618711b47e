/*
 * Exercises the layout jobs by running them through the host process and inspecting the PDF left
 * in staging. Each test starts from a clean session, puts its inputs in the work folder or the
 * info files, calls one job, and checks the result with PdfSharp: the page count, page sizes, and
 * whether each page holds image XObjects. Several tests run a job twice to show that a second run
 * appends to the output instead of replacing it.
 */
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using Xunit;
using static Support;

/// <summary>The jobs that lay images, tables and text out on pages.</summary>
public class LayoutJobsTests
{
    /// <summary>
    /// Every test shares out/, so the staging, info and work folders are emptied before each one
    /// runs.
    /// </summary>
    public LayoutJobsTests() => NewSession();

    /// <summary>
    /// Copies a fixture from tests/data into the work folder, overwriting any earlier copy, so the
    /// job acts on a throwaway copy and the checked-in fixture stays as it is.
    /// </summary>
    static string Data(string name)
    {
        var copy = Path.Combine(Work, name);
        File.Copy(Path.Combine(Root, "tests", "data", name), copy, true);
        return copy;
    }

    /// <summary>
    /// Writes base64.txt with one "data" field naming the file, then expects the job to print "0".
    /// The "x" argument is passed through unchanged.
    /// </summary>
    static void Merge(string path)
    {
        Fields("data", path);
        Assert.Equal("0", Host("MergeUploadFile", "x"));
    }

    [Fact]
    public void MergeUploadFileWithImagesAddsAnImagePageEach()
    {
        // A JPEG and a GIF are merged one after the other, so each should add one page that
        // carries an image.
        Merge(Image("scan.jpg", 800, 600, ImageFormat.Jpeg));
        Merge(Image("scan.gif", 300, 400, ImageFormat.Gif));
        var doc = Read(OutPdf);
        Assert.Equal(2, doc.PageCount);
        // HasImage is true only when the page's resources list at least one XObject.
        Assert.All(doc.Pages.Cast<PdfPage>(), p => Assert.True(HasImage(p)));
    }

    [Fact]
    public void MergeUploadFileWithExcelPutsEachSheetOnItsOwnPageAndPicturesBeforeTheTable()
    {
        Merge(Data("fruit.xlsx"));
        var doc = Read(OutPdf);
        // The workbook gives three pages. The first holds the sheet's picture and the second holds
        // only the table, so the pictures come before the table.
        Assert.Equal(3, doc.PageCount);
        Assert.True(HasImage(doc.Pages[0]));
        Assert.False(HasImage(doc.Pages[1]));
        // The table is checked as text by piping an external extractor's stdout ("-"). Cell values
        // such as "3.50" must be real text, not part of an image.
        var text = Process.Start(new ProcessStartInfo("pdftotext", $"\"{OutPdf}\" -") { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadToEnd();
        Assert.Contains("Pears", text);
        Assert.Contains("3.50", text);
    }

    [Fact]
    public void MergeUploadFileWithPowerPointPutsEachSlideOnItsOwnPage()
    {
        Merge(Data("slides.pptx"));
        var doc = Read(OutPdf);
        Assert.Equal(2, doc.PageCount);
        Assert.True(HasImage(doc.Pages[0]));
    }

    [Fact]
    public void MergeUploadFileWithPowerPointKeepsEachPictureOfASlide()
    {
        Merge(Data("slides.pptx"));
        // Resolves each XObject reference on the first page to its dictionary and reads its pixel
        // size as "WxH". The sizes are sorted so the order of the resources does not matter.
        var sizes = Read(OutPdf).Pages[0].Resources.Elements.GetDictionary("/XObject").Elements.Values
            .Select(r => (PdfDictionary)((PdfReference)r).Value)
            .Select(d => d.Elements.GetInteger("/Width") + "x" + d.Elements.GetInteger("/Height"));
        Assert.Equal(new[] { "200x150", "90x140" }, sizes.OrderBy(s => s));
    }

    [Fact]
    public void MergeUploadFileWithWordKeepsItsPictureAndAppendsToTheSession()
    {
        Merge(Data("report.docx"));
        Assert.True(HasImage(Read(OutPdf).Pages[0]));
        // A second merge of the same document must add a page to the existing output rather than
        // start over. The job must also leave no tempword_files folder behind in staging.
        Merge(Data("report.docx"));
        Assert.Equal(2, Read(OutPdf).PageCount);
        Assert.False(Directory.Exists(Path.Combine(Staging, "tempword_files")));
    }

    [Fact]
    public void CreatePDFFlowsTheIndexedScansOntoPagesAndAppendsToAnExistingOutput()
    {
        var images = new[] { Image("1.jpg", 400, 300, ImageFormat.Jpeg), Image("2.png", 300, 400, ImageFormat.Png), Image("3.jpg", 500, 500, ImageFormat.Jpeg) };
        // Builds the index as one comma-led "n:path" entry per scan, e.g.
        // ",1:…/1.jpg,2:…/2.png,3:…/3.jpg".
        File.WriteAllText(Path.Combine(Info, "ScanIndexFile.txt"), string.Concat(images.Select((p, i) => "," + (i + 1) + ":" + p)));
        Assert.Equal("0", Host("CreatePDF", 0));
        Assert.Equal(2, Read(OutPdf).PageCount);
        // The three scans flow onto two pages, and the first page carries two of the images.
        Assert.Equal(2, Read(OutPdf).Pages[0].Resources.Elements.GetDictionary("/XObject").Elements.Count);
        // Running again with the same index appends two more pages to the existing output, giving
        // 4.
        Assert.Equal("0", Host("CreatePDF", 0));
        Assert.Equal(4, Read(OutPdf).PageCount);
    }

    [Fact]
    public void CreatePDFFailsForAMissingImage()
    {
        // The single index entry names a file that does not exist. The job must print "-1" and
        // write no output.
        File.WriteAllText(Path.Combine(Info, "ScanIndexFile.txt"), ",1:" + Path.Combine(Work, "missing.jpg"));
        Assert.Equal("-1", Host("CreatePDF", 0));
        Assert.False(File.Exists(OutPdf));
    }

    [Fact]
    public void ManipulatePDFPutsAnImageInPlaceOfAPage()
    {
        File.Copy(Pdf("three.pdf", 301, 302, 303), OutPdf);
        // The fields are the image path and "2", the page it should replace.
        Base64(Image("new.jpg", 200, 100, ImageFormat.Jpeg) + "@#$%^2");
        Assert.Equal("0", Host("ManipulatePDF", 0));
        // Only page 2 changes: it becomes 595 wide and gains an image, while pages 1 and 3 keep
        // widths 301 and 303.
        Assert.Equal(new[] { 301, 595, 303 }, Widths(OutPdf));
        Assert.True(HasImage(Read(OutPdf).Pages[1]));
    }

    [Fact]
    public void CombineToPDFSizesPagesToLandscapeAndPortraitImagesAndCopiesPdfPages()
    {
        var landscape = Image("wide.jpg", 600, 400, ImageFormat.Jpeg);
        var portrait = Image("tall.png", 300, 500, ImageFormat.Png);
        var pdf = Pdf("three.pdf", 301, 302, 303);
        // Each argument is "path:n". The PDF is given n=2 and contributes its page 2 (302 wide).
        // Each image becomes a page sized from its own dimensions.
        Assert.Equal("0", Host("CombineToPDF", landscape + ":0", pdf + ":2", portrait + ":0"));
        var pages = Read(OutPdf).Pages.Cast<PdfPage>().ToArray();
        // The 600×400 image gives a 605×430 page and the 300×500 image gives a 310×465 page, so
        // the page follows the image's orientation.
        Assert.Equal(new[] { 605, 302, 310 }, pages.Select(p => (int)p.Width.Point));
        Assert.Equal(new[] { 430, 500, 465 }, pages.Select(p => (int)p.Height.Point));
        Assert.True(HasImage(pages[0]) && HasImage(pages[2]));
    }

    [Fact]
    public void UploadFileLogsEachScannedPath()
    {
        // Two records separated by "####", each made of a scan path and an upload path.
        Base64("/scans/a.jpg@#$%^/up/a.jpg####/scans/b.jpg@#$%^/up/b.jpg");
        Assert.Equal("0", Host("UploadFile", 0));
        var log = File.ReadAllText(Path.Combine(Logs, "TwainLibCPP.log"));
        Assert.Contains("UploadFile : file path =  /scans/a.jpg", log);
        Assert.Contains("UploadFile : file path =  /scans/b.jpg", log);
    }
}
