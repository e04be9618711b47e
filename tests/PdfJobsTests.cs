/*
 * Tests the jobs that edit the output PDF and the bookkeeping files that track scans. Each test
 * starts a clean session and builds PDFs whose pages are told apart only by width. The info files
 * it seeds are comma-led lists, and the index entries are "n:path". After calling one job through
 * the host, the test reads back page widths, rotations or file contents. Some jobs print a status
 * ("0" or "-1"). Others print nothing, so Host returns null and only their effects are checked.
 */
using System.IO;
using Xunit;
using static Support;

/// <summary>The jobs that read, write and merge PDFs, and the scan-file rules they rest on.</summary>
public class PdfJobsTests
{
    public PdfJobsTests() => NewSession();

    /// <summary>
    /// Only names the upload; the job is run separately, so a test can also point it at a missing
    /// file.
    /// </summary>
    static void Upload(string path) => Fields("data", path);

    [Fact]
    public void MergeUploadFileMergesAPdfThenAppendsTheNextAndDeletesTheUpload()
    {
        var first = Pdf("first.pdf", 301, 302);
        Upload(first);
        Assert.Equal("0", Host("MergeUploadFile", "x"));
        Upload(Pdf("second.pdf", 401));
        // The first merge creates the output from the upload and the second appends to it.
        // Afterwards the first upload and base64.txt must both be gone.
        Assert.Equal("0", Host("MergeUploadFile", "x"));
        Assert.Equal(new[] { 301, 302, 401 }, Widths(OutPdf));
        Assert.False(File.Exists(first));
        Assert.False(File.Exists(Path.Combine(Info, "base64.txt")));
    }

    [Fact]
    public void MergeUploadFileFailsWithoutBase64FileOrUploadedFile()
    {
        // With no base64.txt at all the job fails, and it fails again when the named upload does
        // not exist. In neither case may a non-empty output appear.
        Assert.Equal("-1", Host("MergeUploadFile", "x"));
        Upload(Path.Combine(Work, "missing.pdf"));
        Assert.Equal("-1", Host("MergeUploadFile", "x"));
        Assert.False(File.Exists(OutPdf) && new FileInfo(OutPdf).Length > 0);
    }

    [Fact]
    public void ReOrderPDFPagesMovesPagesAfterTheTarget()
    {
        File.Copy(Pdf("five.pdf", 301, 302, 303, 304, 305), OutPdf);
        // Traced with pages 1–5: arguments 2,5,2 move the two pages from page 2 (302, 303) to
        // after page 5. Then 4,1,1 moves the single page now at position 4 (302) to the front.
        Assert.Equal("0", Host("ReOrderPDFPages", 2, 5, 2));
        Assert.Equal(new[] { 301, 304, 305, 302, 303 }, Widths(OutPdf));
        Assert.Equal("0", Host("ReOrderPDFPages", 4, 1, 1));
        Assert.Equal(new[] { 302, 301, 304, 305, 303 }, Widths(OutPdf));
    }

    [Fact]
    public void RemovePDFPagesRemovesFromAPageOrTheLastPages()
    {
        File.Copy(Pdf("five.pdf", 301, 302, 303, 304, 305), OutPdf);
        File.WriteAllText(Path.Combine(Info, "ScanIndexFile.txt"), ",1:a.jpg,2:b.jpg,3:c.jpg,4:d.jpg,5:e.jpg");
        File.WriteAllText(Path.Combine(Info, "ScanFile.txt"), ",a.jpg,b.jpg,c.jpg,d.jpg,e.jpg,COMPLETE");
        // Arguments 2,2 remove pages 2 and 3. The index keeps a, d and e, renumbered 1 to 3 with
        // no gaps.
        Assert.Equal("0", Host("RemovePDFPages", 2, 2));
        Assert.Equal(new[] { 301, 304, 305 }, Widths(OutPdf));
        Assert.Equal(",1:a.jpg,2:d.jpg,3:e.jpg", File.ReadAllText(Path.Combine(Info, "ScanIndexFile.txt")));
        // A start of 0 removes the given count from the end, so 305 is dropped.
        Assert.Equal("0", Host("RemovePDFPages", 0, 1));
        Assert.Equal(new[] { 301, 304 }, Widths(OutPdf));
    }

    [Fact]
    public void RemovePDFPagesOfAllPagesDeletesTheOutputAndAsksTheWebApplicationToDeleteItsLink()
    {
        File.Copy(Pdf("two.pdf", 301, 302), OutPdf);
        var link = "http://127.0.0.1:5050/old-output.pdf&&&&2";
        // The link file is written with a trailing newline, and clienturl.txt names the web
        // application to call.
        File.WriteAllText(Path.Combine(Info, "OutputPDFLink.txt"), link + "\n");
        File.WriteAllText(Path.Combine(Info, "clienturl.txt"), "http://127.0.0.1:8090/");
        // Removing pages 1 and 2 of a two-page file empties it. The job must then delete the
        // output, clear the link file, and POST the old link to deletefile.php.
        Assert.Equal("0", Host("RemovePDFPages", 1, 2));
        Assert.False(File.Exists(OutPdf));
        Assert.Equal("", File.ReadAllText(Path.Combine(Info, "OutputPDFLink.txt")));
        Assert.Contains("POST /deletefile.php " + link, File.ReadAllText(Path.Combine(Out, "webapp.log")));
    }

    [Fact]
    public void RemovePDFPageRemovesOnePageAndDeletesAOnePageFile()
    {
        var pdf = Pdf("three.pdf", 301, 302, 303);
        // This job prints nothing, so Host returns null. Page 2 is removed in place.
        Assert.Null(Host("RemovePDFPage", pdf, 2));
        Assert.Equal(new[] { 301, 303 }, Widths(pdf));
        var single = Pdf("one.pdf", 301);
        // Removing the only page deletes the file instead of leaving a PDF with no pages.
        Host("RemovePDFPage", single, 1);
        Assert.False(File.Exists(single));
    }

    [Fact]
    public void RotatePDFPageTurnsOnePageOrAllPagesByAQuarter()
    {
        var pdf = Pdf("three.pdf", 301, 302, 303);
        Host("RotatePDFPage", pdf, 2);
        Host("RotatePDFPage", pdf, 2);
        // Two quarter turns of page 2 give 180. Other pages stay at 0.
        Assert.Equal(new[] { 0, 180, 0 }, Rotations(pdf));
        // Page -1 turns every page by another 90, so 0 becomes 90 and 180 becomes 270. The widths
        // stay the same because only the rotation entry changes.
        Host("RotatePDFPage", pdf, -1);
        Assert.Equal(new[] { 90, 270, 90 }, Rotations(pdf));
        Assert.Equal(new[] { 301, 302, 303 }, Widths(pdf));
    }

    [Fact]
    public void ExtractRequestPageWritesThatPageAloneAndNothingForAMissingSource()
    {
        var dest = Path.Combine(Work, "page.pdf");
        Host("ExtractRequestPage", Pdf("three.pdf", 301, 302, 303), dest, 3);
        Assert.Equal(new[] { 303 }, Widths(dest));
        var none = Path.Combine(Work, "none.pdf");
        // With a missing source no destination file is created.
        Host("ExtractRequestPage", Path.Combine(Work, "missing.pdf"), none, 1);
        Assert.False(File.Exists(none));
    }

    [Fact]
    public void GetPDFPagesCountsPagesAndZeroForNoFile()
    {
        Assert.Equal("2", Host("GetPDFPages", Pdf("two.pdf", 301, 302)));
        // The count is printed as text, and a missing file counts as "0".
        Assert.Equal("0", Host("GetPDFPages", Path.Combine(Work, "missing.pdf")));
    }

    [Fact]
    public void GetCurrentScanStatusWritesScannedImagesAndPdfPages()
    {
        File.Copy(Pdf("three.pdf", 301, 302, 303), OutPdf);
        File.WriteAllText(Path.Combine(Info, "ScanFile.txt"), ",a.jpg,b.jpg,COMPLETE");
        Assert.Equal("0", Host("GetCurrentScanStatus"));
        // ScannedImages counts the scan entries before the COMPLETE marker (2), and PDFPages
        // counts the output's pages (3).
        Assert.Equal("{\"ScannedImages\" : 2,\"PDFPages\" : 3}", File.ReadAllText(Path.Combine(Info, "DLLResult.txt")));
    }

    [Fact]
    public void UpdateMainScanFileRemoveRenumbersTheIndexAndDropsTheScan()
    {
        File.WriteAllText(Path.Combine(Info, "ScanIndexFile.txt"), ",1:a.jpg,2:b.jpg,3:c.jpg");
        File.WriteAllText(Path.Combine(Info, "ScanFile.txt"), ",a.jpg,b.jpg,c.jpg,COMPLETE");
        // Removing entry 2 renumbers the index to 1 and 2 and drops b from the scan file. As
        // asserted, the COMPLETE marker goes too.
        Host("UpdateMainScanFile", 2, "REMOVE");
        Assert.Equal(",1:a.jpg,2:c.jpg", File.ReadAllText(Path.Combine(Info, "ScanIndexFile.txt")));
        Assert.Equal(",a.jpg,c.jpg", File.ReadAllText(Path.Combine(Info, "ScanFile.txt")));
        // An entry number past the end leaves the scan file unchanged.
        Host("UpdateMainScanFile", 5, "REMOVE");
        Assert.Equal(",a.jpg,c.jpg", File.ReadAllText(Path.Combine(Info, "ScanFile.txt")));
    }

    [Fact]
    public void UpdateMainScanFileReorderSwapsWithTheTargetOrRenumbersPastTheEnd()
    {
        var index = Path.Combine(Info, "ScanIndexFile.txt");
        File.WriteAllText(index, ",1:a.jpg,2:b.jpg,3:c.jpg");
        // Arguments 2,3,1 swap entries 2 and 3, so b and c trade places while the numbers stay 1
        // to 3.
        Host("UpdateMainScanFile", 0, "REORDER", 2, 3, 1);
        Assert.Equal(",1:a.jpg,2:c.jpg,3:b.jpg", File.ReadAllText(index));
        // With target 4, past the last entry, entry 3 is renumbered to 4 instead of swapped.
        Host("UpdateMainScanFile", 0, "REORDER", 3, 4, 1);
        Assert.Equal(",1:a.jpg,2:c.jpg,4:b.jpg", File.ReadAllText(index));
    }
}
