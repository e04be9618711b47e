/*
 * Runs a file-driven PDF workflow in which each public entry point reads its request from text
 * files in an info folder, works on one shared output PDF in a staging folder, and reports back
 * through further text files and a log. An uploaded PDF, Word, Excel, PowerPoint or image file is
 * first rendered to a temporary PDF with iText. Word goes through HTML built by OpenXmlPowerTools,
 * while Excel and PowerPoint are read part by part through the Open XML SDK. MergePDF then appends
 * that temporary PDF to the shared output. Scanned images are listed in ScanFile and indexed as
 * "page:path" entries in ScanIndexFile, and the remove and reorder operations keep that index in
 * step with the PDF's pages. Most entry points first drop zero-length leftovers with Delete0KBPDF
 * and return 0 on success or -1 on failure instead of throwing.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Spreadsheet;
using iText.Html2pdf;
using iText.IO.Image;
using iText.Kernel.Events;
using iText.Kernel.Pdf;
using iText.Kernel.Utils;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using OpenXmlPowerTools;
using PDFUtility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using DocumentFormat.OpenXml;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Reflection;
using System.Diagnostics;
using System.Net;
using iText.Kernel.Geom;

namespace PDFUtility
{
    //Offline Server Automation

    public partial class PDFOpns
    {

        /// <summary>
        /// The executing assembly's path with the exact, case-sensitive text "PDFUtility.dll"
        /// removed, so it ends in the assembly's folder and a separator. Every path below appends a
        /// "..\" relative path to it, so they all resolve into staging, info and logs folders that
        /// sit beside the assembly folder.
        /// </summary>
        private static string workingFolder = Assembly.GetExecutingAssembly().Location.Replace("PDFUtility.dll", "");

        /// <summary>
        /// Checked against string.Empty in MergeWord; while it is empty the converted HTML is
        /// written to TempWordHTML's own location.
        /// </summary>
        private const string outputDirectory = "";
        private const string outputPath = "";

        /// <summary>
        /// The shared output document. Merges append to it, and the reorder, remove and
        /// page-replace operations rewrite it in place.
        /// </summary>
        private static string FinalPDF = workingFolder + @"..\staging\out.pdf";
        /// <summary>
        /// Snapshot of FinalPDF taken before FinalPDF is reopened for writing. A PdfWriter on
        /// FinalPDF truncates it, so its old pages must be read back from this copy.
        /// </summary>
        private static string FinalPDFCopy = workingFolder + @"..\staging\outcopy.pdf";
        /// <summary>
        /// One-image PDF built by MergeImage and ManipulatePDF before it is merged or spliced into
        /// FinalPDF.
        /// </summary>
        private static string TempImgPDF = workingFolder + @"..\staging\tempimg.pdf";
        /// <summary>
        /// Scratch output for page reorder, remove and rotate; the result is then moved or copied
        /// over the real file.
        /// </summary>
        private static string TempReorderPDF = workingFolder + @"..\staging\reorder.pdf";
        private static string TempWordPDF = workingFolder + @"..\staging\tempword.pdf";
        private static string TempWordHTML = workingFolder + @"..\staging\tempword.html";
        /// <summary>
        /// Equals the folder MergeWord derives from TempWordHTML by dropping ".html" and adding
        /// "_files". getBase64Img resolves relative image paths against this folder's parent.
        /// </summary>
        private static string TempImgFolder = workingFolder + @"..\staging\tempword_files";
        private static string TempExcelPDF = workingFolder + @"..\staging\tempexcel.pdf";
        private static string TempPPTPDF = workingFolder + @"..\staging\tempppt.pdf";
        /// <summary>
        /// Request file. Its first line holds fields separated by "@#$%^" (ReadBase64) or records
        /// separated by "####" (ReadMultiLineBase64), and the request handlers delete it when they
        /// finish.
        /// </summary>
        private static string TempBase64File = workingFolder + @"..\info\base64.txt";
        /// <summary>
        /// Single line of comma-separated scanned image paths.
        /// </summary>
        private static string ScanFile = workingFolder + @"..\info\ScanFile.txt";
        /// <summary>
        /// Single line of ",page:path" entries, appended to by WriteMainScanFile and rewritten by
        /// UpdateMainScanFile; blank and "COMPLETE" entries are skipped by every reader here.
        /// </summary>
        private static string ScanIndexFile = workingFolder + @"..\info\ScanIndexFile.txt";
        private static string LogFilePath = workingFolder + @"..\logs\TwainLibCPP.log";
        /// <summary>
        /// Holds one link line of the form "link&amp;&amp;&amp;&amp;count" written by
        /// UploadOutputFile. UpdateMainScanFile, UploadFirstScanFile and DeleteOldOutputFile empty
        /// it.
        /// </summary>
        private static string OutputPDFPath = workingFolder + @"..\info\OutputPDFLink.txt";
        /// <summary>
        /// Query output as written by WriteResultToFile: a status line, then either a message or
        /// delimited header and data rows.
        /// </summary>
        private static string QueryResultPath = workingFolder + @"..\info\QueryResult.txt";
        private static string TempOutPDF = workingFolder + @"..\staging\tempout.pdf";
        /// <summary>
        /// Its first line is a base URL, and DeleteOldOutputFile appends "deletefile.php" to it
        /// directly.
        /// </summary>
        private static string ClientURLFile = workingFolder + @"..\info\clienturl.txt";
        /// <summary>
        /// Receives the status JSON written by GetCurrentScanStatus.
        /// </summary>
        private static string DLLResultPath = workingFolder + @"..\info\DLLResult.txt";

        /// <summary>
        /// Page rotations in degrees as PDF numbers; MergeImage hands LANDSCAPE to the orientation
        /// event handler.
        /// </summary>
        private static PdfNumber PORTRAIT = new PdfNumber(0);
        private static PdfNumber LANDSCAPE = new PdfNumber(90);
        private static PdfNumber INVERTEDPORTRAIT = new PdfNumber(180);
        private static PdfNumber SEASCAPE = new PdfNumber(270);

        /// <summary>
        /// The UploadPath argument is replaced by the path read from the request file, so the
        /// caller's value is never used. The file's extension picks the converter, and every
        /// converter ends by appending to FinalPDF. Whether it succeeds or fails, the finally block
        /// removes the temporaries, the uploaded file itself and the request file.
        /// </summary>
        public static int MergeUploadFile(string UploadPath)
        {
            int returnvalue = 0;
            string base64Data = "";
            string fileName = "";
            try
            {
                setOutputPath();
                Delete0KBPDF();
                
                //Read Base64 File
                string[] txt = ReadBase64();
                // A missing or empty request file yields the single-element array {""}, so such a
                // request ends here with -1. The finally block still runs.
                if (txt.Length < 2) return -1;
                base64Data = txt[0];
                fileName = txt[1];

                WriteLog(new string[] { "MergeUploadFile : base64Data : ", txt.Length.ToString() });
                WriteLog(new string[] { "MergeUploadFile : UploadPath : ", base64Data });
                WriteLog(new string[] { "MergeUploadFile : fileName :", fileName});

                FileInfo fi = new FileInfo(fileName);
                // The extension is lower-cased before comparing, so "Scan.JPG" gives ".jpg" and
                // falls through to the image branch.
                string ext = fi.Extension.ToLower();

                UploadPath = fileName;

                if (ext == ".pdf") //Merging PDF
                {
                    returnvalue = MergePDF(UploadPath);
                }
                else if (ext == ".doc" || ext == ".docx") //Merging Word
                {
                    returnvalue = MergeWord(UploadPath);
                }
                else if (ext == ".xls" || ext == ".xlsx") //Merging Excel
                {
                    returnvalue = MergeExcel(UploadPath);
                }
                else if (ext == ".ppt" || ext == ".pptx") //Merging PPT
                {
                    returnvalue = MergePPT(UploadPath);
                }
                else
                {
                    // Any extension not matched above is treated as an image. With a non-empty
                    // path, MergeImage loads the file, builds a one-page PDF and merges it.
                    returnvalue = MergeImage(UploadPath);
                }
                WriteLog(new string[] { "Return value : " });
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "MergeUploadFile : ", ex.Message, ex.StackTrace });
                return -1;
            }
            finally
            {
                // The deletes run in order inside a single try. File.Delete on a missing file does
                // not throw, but any other exception skips the deletes after it and is swallowed.
                try
                {
                    File.Delete(FinalPDFCopy);
                    File.Delete(TempImgPDF);
                    File.Delete(TempReorderPDF);
                    File.Delete(TempWordPDF);
                    File.Delete(TempWordHTML);
                    File.Delete(TempExcelPDF);
                    File.Delete(TempPPTPDF);
                    File.Delete(fileName);
                    File.Delete(TempBase64File);

                    if (Directory.Exists(TempImgFolder))
                        Directory.Delete(TempImgFolder, true);
                }
                catch
                {

                }
            }
            return returnvalue;
        }

        /// <summary>
        /// Moves NoOfPages pages starting at FromPage so that they start at position ToPage.
        /// Positions are 1-based. For example, with 5 pages, FromPage 2, ToPage 4 and NoOfPages 1,
        /// the list [1,2,3,4,5] loses 2 to give [1,3,4,5], and 2 is inserted at index 3 to give
        /// [1,3,4,2,5]. The new order is copied into TempReorderPDF, which then replaces FinalPDF,
        /// and the scan index is updated to match. When there is no output PDF, only the index is
        /// updated.
        /// </summary>
        public static int ReOrderPDFPages(int FromPage, int ToPage, int NoOfPages)
        {
            try
            {
                setOutputPath();
                Delete0KBPDF();
                if (File.Exists(FinalPDF))
                {
                    if (!File.Exists(FinalPDF))
                    {
                        FileStream fs = File.Create(FinalPDF);
                        fs.Close();
                    }

                    PdfReader pdfReader = new PdfReader(FinalPDF);
                    PdfWriter pdfWriter = new PdfWriter(TempReorderPDF);
                    PdfDocument sourcePdfDoc = new PdfDocument(pdfReader);
                    PdfDocument destPdfDoc = new PdfDocument(pdfWriter);
                    sourcePdfDoc.GetPage(1).CopyTo(destPdfDoc);

                    List<int> listOfPageNo = new List<int>();

                    // Builds the page numbers of the source document in their current order; these
                    // are the original numbers, not positions.
                    for (int i = 1; i <= sourcePdfDoc.GetNumberOfPages(); i++)
                    {
                        listOfPageNo.Add(i);
                    }

                    for (int i = 0; i < NoOfPages; i++)
                    {
                        // List.Remove works by value, so the removed pages are exactly FromPage
                        // through FromPage+NoOfPages-1 of the source, even as the list shrinks.
                        listOfPageNo.Remove(FromPage + i);
                    }

                    for (int i=0;i<NoOfPages;i++)
                    {
                        // Converts the 1-based target position to a 0-based list index. Inserting
                        // at an index equal to Count appends, so only an index past the end takes
                        // the Add branch below.
                        int insertAt = ToPage + i - 1;

                        if (insertAt > listOfPageNo.Count())
                            listOfPageNo.Add(FromPage + i);
                        else
                            listOfPageNo.Insert(insertAt, FromPage + i);
                    }

                    // CopyPagesTo copies pages in the order the list gives, which is what makes
                    // the reorder take effect.
                    sourcePdfDoc.CopyPagesTo(listOfPageNo, destPdfDoc);
                    sourcePdfDoc.Close();
                    destPdfDoc.Close();
                    // The old file is deleted first because File.Move fails when the destination
                    // already exists.
                    File.Delete(FinalPDF);
                    File.Move(TempReorderPDF, FinalPDF);
                    UpdateMainScanFile(0, "REORDER", FromPage, ToPage, NoOfPages);
                }
                else
                {
                    UpdateMainScanFile(0, "REORDER", FromPage, ToPage, NoOfPages);
                    UploadFirstScanFile();
                }                            
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "ReOrderPDFPages", ex.Message, ex.StackTrace });
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Removes NoOfPages pages starting at FromPage from FinalPDF, and removes their entries
        /// from the scan index. A FromPage of 0 means the last NoOfPages pages. If NoOfPages equals
        /// the page count, the whole output file is deleted and the published links are cleared
        /// instead. Without an output PDF, only the index is updated.
        /// </summary>
        public static int RemovePDFPages(int FromPage, int NoOfPages)
        {
            try
            {
                setOutputPath();
                Delete0KBPDF();
                if (File.Exists(FinalPDF))
                {
                    WriteLog(new string[] { "RemovePDFPages", FromPage.ToString(), NoOfPages.ToString() });
                    PdfReader pdfReader = new PdfReader(FinalPDF);
                    PdfDocument sourcePdfDoc = new PdfDocument(pdfReader);
                    // Only the counts are compared, so asking for as many pages as the document
                    // has always deletes the whole file, whatever FromPage is.
                    if (sourcePdfDoc.GetNumberOfPages() == NoOfPages) //Delete all the pages                
                    {
                        sourcePdfDoc.Close();
                        pdfReader.Close();
                        WriteLog(new string[] { "RemovePDFPages", "Deleting all pages." });
                        File.Delete(FinalPDF);                        
                        // Posts each saved link to the client's delete service, then empties the
                        // link file.
                        DeleteOldOutputFile();
                        return 0;
                    }

                    PdfWriter pdfWriter = new PdfWriter(TempReorderPDF);

                    PdfDocument destPdfDoc = new PdfDocument(pdfWriter);

                    if (FromPage == 0)
                        FromPage = sourcePdfDoc.GetNumberOfPages() - NoOfPages + 1;

                    sourcePdfDoc.GetPage(1).CopyTo(destPdfDoc);

                    List<int> listOfPageNo = new List<int>();

                    for (int i = 1; i <= sourcePdfDoc.GetNumberOfPages(); i++)
                    {
                        listOfPageNo.Add(i);
                    }

                    for (int i = 0; i < NoOfPages; i++)
                    {
                        // The list holds original page numbers, so this removes source page
                        // FromPage+i by value.
                        listOfPageNo.Remove(FromPage + i);
                        // Each removal renumbers the index, so the next page to remove is FromPage again
                        UpdateMainScanFile(FromPage, "REMOVE");
                    }

                    sourcePdfDoc.CopyPagesTo(listOfPageNo, destPdfDoc);
                    sourcePdfDoc.Close();
                    destPdfDoc.Close();
                    File.Delete(FinalPDF);
                    File.Move(TempReorderPDF, FinalPDF);
                }
                else
                {
                    // Example: with entries 3:a, 4:b and 5:c, FromPage 3 and NoOfPages 2, the
                    // first call drops 3:a and renumbers to 3:b and 4:c. The second call then
                    // drops 3:b.
                    for (int i = 0; i < NoOfPages; i++)
                    {
                        UpdateMainScanFile(FromPage, "REMOVE");
                    }

                    UploadFirstScanFile();
                }
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "RemovePDFPages", ex.Message, ex.StackTrace });
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Runs one SQL query described by the request file and writes the resulting table, or the
        /// error message, to QueryResultPath. On success, WriteResultToFile also publishes that
        /// file through UploadOutputFile. The query text is executed exactly as it was given.
        /// </summary>
        public static int ExecuteQuery()
        {
            int returnvalue = 0;
            string base64Data = "";
            string dataSource = "";
            string dbType = "";
            string database = "";
            string username = "";
            string password = "";
            string query = "";
            string connectionString = "";
            try
            {
                setOutputPath();
                Delete0KBPDF();
                WriteLog(new string[] { "ExecuteQuery : started :" });
                // WriteResultToFile appends, so the old result is removed first to keep one result
                // per run.
                File.Delete(QueryResultPath);
                
                //Read Base64 File            
                string[] txt = ReadBase64();
                
                // The request must carry six "@#$%^"-separated fields in this order: server,
                // database, type, user, password, query.
                if (txt.Length < 6) return -1;
                dataSource = txt[0];
                database = txt[1];
                dbType = txt[2];
                username = txt[3];
                password = txt[4];
                query = txt[5];

                SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder();
                // Type "sql" uses a SQL login with port 1433 added in SqlClient's "server,port"
                // form. Any other type connects with the current Windows identity.
                if (dbType == "sql")
                {
                    connectionBuilder.DataSource = dataSource + ",1433";
                    connectionBuilder.InitialCatalog = database;
                    connectionBuilder.UserID = username;
                    connectionBuilder.Password = password;
                }
                else
                {
                    connectionBuilder.DataSource = dataSource;
                    connectionBuilder.InitialCatalog = database;
                    connectionBuilder.IntegratedSecurity = true;
                }
                connectionString = connectionBuilder.ConnectionString;

                // The connection string has already been captured above, so masking the password
                // here only changes what gets logged.
                if (dbType == "sql")
                    connectionBuilder.Password = "****";

                WriteLog(new string[] { "ExecuteQuery : connectionString :", connectionBuilder.ConnectionString });

                DataTable results = new DataTable();
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        using (var sqlAdapter = new SqlDataAdapter(command))
                        {
                            // SqlDataAdapter.Fill opens the closed connection itself and closes it
                            // again afterwards.
                            sqlAdapter.Fill(results);
                        }
                    }
                }
                WriteResultToFile(results, "SUCCESS");
                WriteLog(new string[] { "Executing query complete : " });
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "ExecuteQuery : ", ex.Message, ex.StackTrace });
                // Writes a FAILURE status line and the message. On this path nothing is uploaded,
                // because WriteResultToFile returns before its upload step.
                WriteResultToFile(null, "FAILURE",ex.Message);
                return -1;
            }
            finally
            {
                try
                {
                    File.Delete(TempBase64File);
                }
                catch
                {

                }
            }
            return returnvalue;
        }

        //Create PDF
        public static int CreatePDF(int input)
        {
            // Builds a PDF with one image per live entry of the scan index, in index order. It
            // then appends that PDF to FinalPDF, or makes it FinalPDF when no output exists yet.
            // The input parameter plays no part. TempOutPDF is deleted in the finally block on
            // both success and failure.
            WriteLog(new string[] { "CreatePDF : started" });
            try
            {
                setOutputPath();
                Delete0KBPDF();
                // A leftover temp file is removed and an empty one is created; the PdfWriter below
                // overwrites it anyway.
                if (File.Exists(TempOutPDF))
                    File.Delete(TempOutPDF);

                if (!File.Exists(TempOutPDF))
                {
                    FileStream fs = File.Create(TempOutPDF);
                    fs.Close();
                }

                //Read scanned files path
                string[] scannedImages = ReadMainScanFile();

                PdfDocument pdfDoc = new PdfDocument(new PdfWriter(TempOutPDF));
                Document document = new Document(pdfDoc);
                var path = "";
                for (int cnt = 0; cnt < scannedImages.Length; cnt++)
                {
                    if (scannedImages[cnt] != "" && scannedImages[cnt] != "COMPLETE")
                    {
                        // Index entries have the form "page:path", and the image is loaded from
                        // the second field of the ':' split.
                        path = scannedImages[cnt].Split(':')[1];
                        ImageData imgdata = ImageDataFactory.Create(path);
                        iText.Layout.Element.Image pdfImg = new iText.Layout.Element.Image(imgdata);

                        //Add image to pdf
                        document.Add(pdfImg);
                    }
                }

                //Close document
                document.Close();
                pdfDoc.Close();

                // An existing output keeps its pages, and the new image pages are appended after
                // them.
                if (File.Exists(FinalPDF))
                { 
                    WriteLog(new string[] { "CreatePDF : PDF already exists , merging" });
                    MergePDF(TempOutPDF);
                }
                else
                {
                    File.Copy(TempOutPDF, FinalPDF, true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "CreatePDF : ", ex.Message, ex.StackTrace });
                return -1;
            }
            finally
            {
                File.Delete(TempOutPDF);
            }
            return 0;
        }

        //Manipulate PDF
        public static int ManipulatePDF(int input)
        {
            // Replaces pages of FinalPDF with images. Each "####"-separated record is
            // "imagePath@#$%^pageNo". For each record, the image becomes a one-page PDF, FinalPDF
            // is snapshotted, and FinalPDF is rebuilt page by page with the image at pageNo. With
            // 4 pages and pageNo 2, the output is page 1, the image, page 3, page 4. A pageNo
            // outside 1..n leaves the pages unchanged. Records apply in order, so a later record
            // sees earlier replacements.
            try
            {
                setOutputPath();
                Delete0KBPDF();
                string[] txt = ReadMultiLineBase64();
                if (File.Exists(FinalPDF))
                {
                    foreach (string t in txt)
                    {
                        if (t.Trim() == "")
                            continue;
                        string[] item = t.Split(new string[] { "@#$%^" }, StringSplitOptions.None);

                        // Records that do not split into exactly two fields are skipped. A
                        // non-numeric page number makes int.Parse throw, which ends the whole call
                        // with -1 after any earlier records have already been applied.
                        if (item.Length == 2)
                        {
                            var newImage = item[0];
                            var pageNo = int.Parse(item[1]);
                            
                            WriteLog(new string[] { "ManipulatePDF : newImage =", newImage, ", pageNo =", pageNo.ToString() });

                            if (!File.Exists(TempImgPDF))
                            {
                                FileStream fs = File.Create(TempImgPDF);
                                fs.Close();
                            }

                            PdfDocument generatedPdfDoc = new PdfDocument(new PdfWriter(TempImgPDF));
                            Document document = new Document(generatedPdfDoc);

                            //Load image                        
                            ImageData data = ImageDataFactory.Create(newImage);

                            //Create an Image object
                            iText.Layout.Element.Image pdfImg = new iText.Layout.Element.Image(data);

                            //Add image to pdf
                            document.Add(pdfImg);

                            //Close document
                            document.Close();
                            generatedPdfDoc.Close();

                            if (File.Exists(FinalPDFCopy))
                                File.Delete(FinalPDFCopy);

                            // The copy is required because opening a PdfWriter on FinalPDF
                            // truncates it before its pages could be read.
                            File.Copy(FinalPDF, FinalPDFCopy, true);
                            PdfDocument targetPdfDoc = new PdfDocument(new PdfWriter(FinalPDF));

                            PdfMerger merger = new PdfMerger(targetPdfDoc);
                            //Add pages from the first document
                            PdfDocument firstSourcePdf = new PdfDocument(new PdfReader(FinalPDFCopy));
                            PdfDocument secondSourcePdf = new PdfDocument(new PdfReader(TempImgPDF));

                            WriteLog(new string[] { "ManipulatePDF : 111, secondSourcePdf.GetNumberOfPages() :" , firstSourcePdf.GetNumberOfPages().ToString()});

                            int n = firstSourcePdf.GetNumberOfPages();
                            // Exactly one page is merged per source position, so the page count
                            // stays n.
                            for (int i = 1; i <= n; i++)
                            {
                                if (pageNo == i)
                                {
                                    merger.Merge(secondSourcePdf, 1, 1);
                                }
                                else
                                {
                                    merger.Merge(firstSourcePdf, i, i);
                                }
                            }

                            //Close documents
                            firstSourcePdf.Close();
                            merger.Close();
                            secondSourcePdf.Close();
                            targetPdfDoc.Close();                                                       
                        }
                    }
                }
                else
                {
                    // With no output PDF there is nothing to replace, and only the published link
                    // is cleared.
                    UploadFirstScanFile();
                }
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "ManipulatePDF : ", ex.Message, ex.StackTrace });
                return -1;
            }
            finally
            {
                try
                {
                    File.Delete(FinalPDFCopy);
                    File.Delete(TempImgPDF);
                }
                catch
                {

                }
            }
            return 0;
        }

        //Upload File
        public static int UploadFile(int input)
        {
            // Parses the same "####" / "@#$%^" record format as ManipulatePDF and logs the first
            // field of each two-field record.
            try
            {
                setOutputPath();
                Delete0KBPDF();
                string[] txt = ReadMultiLineBase64();
                
                foreach(string t in txt)
                {
                    if (t.Trim() == "")
                        continue;
                    string[] item = t.Split(new string[] { "@#$%^" }, StringSplitOptions.None);

                    if (item.Length == 2)
                    {
                        var requestPath = item[0]; //path from scanner
                        var autoUploadPath = item[1]; //upload path

                        WriteLog(new string[] { "UploadFile : file path =", requestPath });
                    }
                }                                               
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "UploadFile : ", ex.Message, ex.StackTrace });
                return -1;
            }
            return 0;
        }

        public static int StartLocalServer(int input)
        {
            // Clears zero-length leftovers and then calls StartServer; any exception is logged and
            // gives -1.
            try
            {
                setOutputPath();
                Delete0KBPDF();
                StartServer();
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "StartLocalServer : ", ex.Message, ex.StackTrace });
                return -1;
            }
            return 0;
        }

        //Get Current Scan Status
        public static int GetCurrentScanStatus()
        {
            string content;
            // Writes {"ScannedImages": x, "PDFPages": y} to DLLResultPath. y is the output PDF's
            // page count, or 0 when there is no output.
            try
            {
                WriteLog(new string[] { "GetCurrentScanStatus : started" });
                
                //Read already uploaded information
                var existingScan = ReadMainScanFile();

                //Read Current Scanned records
                var scannedImages = ReadScanFile();

                var alreadyExistingScannedCount = 0;

                //remove files that were already scanned
                for (var i = 0; i < scannedImages.Length; i++)
                {
                    if (scannedImages[i].Trim() == "")
                        continue;

                    int existingCount = 0;
                    bool isAlreadyExists = false;
                    for (var j = 0; j < existingScan.Length; j++)
                    {
                        if (existingScan[j] == "" || existingScan[j] == "COMPLETE")
                            continue;

                        if (scannedImages[i].Trim() == existingScan[j].Split(':')[1].Trim())
                            isAlreadyExists = true;

                        existingCount++;
                    }
                    alreadyExistingScannedCount = existingCount;
                    break;
                }

                var pageNo = 0;
                if (File.Exists(FinalPDF))
                    pageNo = GetPDFPages(FinalPDF);

                // x is the number of comma-split ScanFile fields minus 2, so a line splitting into
                // 5 fields reports 3. The JSON is built by string concatenation.
                content = "{\"ScannedImages\" : " + (scannedImages.Length - 2) + ",\"PDFPages\" : " + pageNo + "}";
                WriteLog(new string[] { "GetCurrentScanStatus : content : ", content });
                
                WriteLog(new string[] { "Formatted" });
                WriteDLLOutputFile(content);                
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "GetCurrentScanStatus : ", ex.Message, ex.StackTrace });
                return -1;
            }
            return 0;
        }

        //Stop Local server
        public static int StopLocalServer()
        {
            // Kills every process with the fixed server name and waits for each one to exit. It
            // returns 1 on success, unlike the other entry points, which return 0, and -1 on
            // error.
            try
            {
                Process[] servers = Process.GetProcessesByName("CalneVia");
                if (servers.Length != 0)
                {
                    for (var i = 0; i < servers.Length; i++)
                    {
                        servers[i].Kill();
                        servers[i].WaitForExit();
                        WriteLog(new string[] { "StopLocalServer :Server stopped " });
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "StopLocalServer : ", ex.Message, ex.StackTrace });
                return -1;
            }
            return 1;
        }

        //Merge PDF
        private static int MergePDF(string UploadPath)
        {
            // Appends all pages of UploadPath to FinalPDF. If FinalPDF is missing, an empty file
            // is created and only the new pages are written. Otherwise FinalPDF is first copied to
            // FinalPDFCopy, its old pages are merged back from that copy, and the new pages are
            // merged after them. Errors are logged and rethrown, so each caller's catch turns them
            // into -1.
            try
            {                
                var isFirstMerge = false;
                if (!File.Exists(FinalPDF))
                {
                    isFirstMerge = true;
                    FileStream fs = File.Create(FinalPDF);
                    fs.Close();
                }
                else
                {
                    if (File.Exists(FinalPDFCopy))
                        File.Delete(FinalPDFCopy);

                    File.Copy(FinalPDF, FinalPDFCopy, true);
                }
                int pagesBeforeMerge = 0;
                // Opening the writer truncates FinalPDF, which is why the snapshot above had to
                // come first.
                PdfDocument targetPdfDoc = new PdfDocument(new PdfWriter(FinalPDF));

                PdfMerger merger = new PdfMerger(targetPdfDoc);
                // With this setting, the merger closes each source document after merging from it.
                merger.SetCloseSourceDocuments(true);

                if (File.Exists(FinalPDFCopy) && !isFirstMerge)
                {
                    PdfDocument firstSourcePdf = new PdfDocument(new PdfReader(FinalPDFCopy));
                    pagesBeforeMerge = firstSourcePdf.GetNumberOfPages();
                    merger.Merge(firstSourcePdf, 1, firstSourcePdf.GetNumberOfPages());
                    firstSourcePdf.Close();
                }

                //Add pages from the second document
                PdfDocument secondSourcePdf = new PdfDocument(new PdfReader(UploadPath));
                merger.Merge(secondSourcePdf, 1, secondSourcePdf.GetNumberOfPages());
                secondSourcePdf.Close();

                //Close documents
                merger.Close();

                targetPdfDoc.Close();

                return 0;
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "MergePDF error : ", ex.Message, ex.StackTrace });
                throw;
            }
        }

        //Merge Image
        private static int MergeImage(string UploadPath = "", iText.Layout.Element.Image pdfImg = null )
        {
            // Has two modes. With a path, it loads that image, lays it on a new document and
            // merges the result into FinalPDF. With an empty path, it lays out the Image object
            // the caller passes, on an explicit first page, and leaves the result in TempImgPDF
            // without merging.
            try
            {
                if (!File.Exists(TempImgPDF))
                {
                    FileStream fs = File.Create(TempImgPDF);
                    fs.Close();
                }

                PdfDocument generatedPdfDoc = new PdfDocument(new PdfWriter(TempImgPDF));
                Document document;
                   
                if (UploadPath != "")
                    document = new Document(generatedPdfDoc);
                else
                {
                    // The empty-path mode requires a non-null pdfImg, because its size is read
                    // next.
                    generatedPdfDoc.AddNewPage();
                    //check pdfImg width and heigth
                    if(pdfImg.GetImageWidth() > pdfImg.GetImageHeight())
                    {
                        WriteLog(new string[] { "MergeImage : changing to landscape : " });
                        //change the temp image pdf to landscape
                        PageSize ps = PageSize.LEGAL;
                        document = new Document(generatedPdfDoc, ps);
                        PageOrientationsEventHandler handler = new PageOrientationsEventHandler();
                        generatedPdfDoc.AddEventHandler(PdfDocumentEvent.START_PAGE, handler);
                        handler.SetOrientation(LANDSCAPE);
                        pdfImg.SetRotationAngle(300);
                    } else
                        document = new Document(generatedPdfDoc);
                }

                // Only the file mode loads the image here; the other mode uses the object it was
                // given.
                if (UploadPath != "")
                {
                    //Load image                        
                    ImageData imgData = ImageDataFactory.Create(UploadPath);

                    //Create an Image object
                    pdfImg = new iText.Layout.Element.Image(imgData);
                }                
                //Add image to pdf
                document.Add(pdfImg);

                //Close document
                document.Close();

                generatedPdfDoc.Close();
                // Only the file mode appends to the output.
                if (UploadPath != "")
                    MergePDF(TempImgPDF);
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "MergeImage", ex.Message, ex.StackTrace });
                throw;
            }
            return 0;
        }

        //Merge HTML
        private static void HTMLtoPDF(string FilePath, string htmlstring)
        {
            // Renders an HTML string to a PDF at FilePath with iText's HtmlConverter and default
            // converter properties, creating the file first if it does not exist.
            if (!File.Exists(FilePath))
            {
                FileStream fs = File.Create(FilePath);
                fs.Close();
            }
            FileStream pdfStream = File.OpenWrite(FilePath);
            ConverterProperties props = new ConverterProperties();
            HtmlConverter.ConvertToPdf(htmlstring, pdfStream, props);
        }

        //Merge Word
        private static int MergeWord(string file)
        {
            // Converts a .docx to HTML with OpenXmlPowerTools, renders that HTML to TempWordPDF,
            // and appends the result to FinalPDF. The bytes are copied into an expandable
            // MemoryStream before the document is opened for editing, so any changes the converter
            // makes stay in memory and never reach the uploaded file.
            FileInfo destFi;
            string htmlText = "";
            FileInfo fi = new FileInfo(file);
            byte[] byteArray = File.ReadAllBytes(fi.FullName);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.Write(byteArray, 0, byteArray.Length);
                using (WordprocessingDocument wDoc = WordprocessingDocument.Open(memoryStream, true))
                {
                    WmlToHtmlConverterSettings settings = new WmlToHtmlConverterSettings();
                    destFi = new FileInfo(TempWordHTML);
                    string destinationDirectory;
                    if (outputDirectory != string.Empty)
                    {
                        DirectoryInfo di = new DirectoryInfo(outputDirectory);
                        if (!di.Exists) throw new Exception("Output directory does not exist");
                        destFi = new FileInfo(System.IO.Path.Combine(di.FullName, destFi.Name));
                    }

                    // Strips the 5-character ".html" and adds "_files", so "...\tempword.html"
                    // becomes "...\tempword_files".
                    destinationDirectory = destFi.FullName.Substring(0, destFi.FullName.Length - 5) + "_files";

                    var imageDirectoryName = destinationDirectory;

                    var imageCounter = 0;

                    // Called by the converter for each embedded image. A counter captured by this
                    // lambda numbers the images image1, image2, and so on across the document.
                    // Each image is saved into the _files folder, and an img element whose src is
                    // a base64 data URI read back from that file is returned.
                    settings.ImageHandler = imageInfo =>
                    {
                        DirectoryInfo localDirInfo = new DirectoryInfo(imageDirectoryName);
                        if (!localDirInfo.Exists)
                            localDirInfo.Create();
                        ++imageCounter;
                        // The content type such as "image/png" gives "png". TIFF images are saved
                        // as GIF and "x-wmf" as WMF, while any other type yields no format.
                        string extension = imageInfo.ContentType.Split(new char[]{ '/' })[1].ToLower();
                        ImageFormat format = null;
                        if (extension == "png")
                            format = ImageFormat.Png;
                        else if (extension == "gif")
                            format = ImageFormat.Gif;
                        else if (extension == "bmp")
                            format = ImageFormat.Bmp;
                        else if (extension == "jpeg")
                            format = ImageFormat.Jpeg;
                        else if (extension == "tiff")
                        {
                            // Convert tiff to gif.
                            extension = "gif";
                            format = ImageFormat.Gif;
                        }
                        else if (extension == "x-wmf")
                        {
                            extension = "wmf";
                            format = ImageFormat.Wmf;
                        }

                        // If the image format isn't one that we expect, ignore it,
                        // and don't return markup for the link.
                        if (format == null)
                            return null;

                        string imageFileName = imageDirectoryName + "/image" + imageCounter.ToString() + "." + extension;
                        try
                        {
                            imageInfo.Bitmap.Save(imageFileName, format);
                        }
                        catch (System.Runtime.InteropServices.ExternalException)
                        {
                            // GDI+ reports save failures as ExternalException. The image is then
                            // dropped from the HTML rather than failing the whole conversion.
                            return null;
                        }
                        // A relative path such as "tempword_files/image1.png", which getBase64Img
                        // resolves against the staging folder.
                        string imgPath = localDirInfo.Name + "/" + "image" + imageCounter.ToString() + "." + extension;
                        XElement img = new XElement(Xhtml.img,
                            new XAttribute(NoNamespace.src, getBase64Img(imgPath)),
                                        imageInfo.ImgStyleAttribute,
                                        imageInfo.AltText != null ?
                                            new XAttribute(NoNamespace.alt, imageInfo.AltText) : null);
                        return img;
                    };
                    // The page title comes from the dc:title core property when present, and falls
                    // back to the file's full path.
                    string title = fi.FullName;
                    var part = wDoc.CoreFilePropertiesPart;
                    if (part != null)
                        title = (string)part.GetXDocument().Descendants(DC.title).FirstOrDefault() ?? fi.FullName;

                    settings.AdditionalCss = "body { margin: 1cm auto; max-width: 20cm; padding: 0; }";
                    settings.PageTitle = title;
                    settings.FabricateCssClasses = true;
                    settings.CssClassPrefix = "pt-";
                    settings.RestrictToSupportedLanguages = false;
                    settings.RestrictToSupportedNumberingFormats = false;

                    XElement html = WmlToHtmlConverter.ConvertToHtml(wDoc, settings);

                    var htmlDocument = new XDocument(
                        new XDocumentType("html", null, null, null),
                        html
                    );
                    // DisableFormatting keeps XDocument from adding indentation whitespace between
                    // elements, which would otherwise show up in the rendered text.
                    var result = htmlDocument.ToString(SaveOptions.DisableFormatting);
                    File.WriteAllText(destFi.FullName, result, Encoding.UTF8);
                    htmlText = result;
                }
            }
            // With empty HTML, no conversion runs and MergePDF is given whatever TempWordPDF
            // already holds.
            if (htmlText != "" )
                HTMLtoPDF(TempWordPDF, htmlText);

            MergePDF(TempWordPDF);
            return 0;
        }

        /// <summary>
        /// Resolves a path relative to the parent of TempImgFolder, loads the image with
        /// System.Drawing, re-saves it in its own raw format, and returns it as a base64 data URI.
        /// The URI prefix is the same whatever the image's format.
        /// </summary>
        private static string getBase64Img(string filePath)
        {
            string fullPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(TempImgFolder), filePath);
            System.Drawing.Image image = System.Drawing.Image.FromFile(fullPath);

            using (MemoryStream m = new MemoryStream())
            {
                image.Save(m, image.RawFormat);
                byte[] imageBytes = m.ToArray();

                // Convert byte[] to Base64 String
                string base64String = "data:image/png;base64, " + Convert.ToBase64String(imageBytes);
                return base64String;
            }
        }


        //Merge Excel
        private static int MergeExcel(string fileName)
        {
            // Renders each worksheet of an .xlsx into TempExcelPDF and appends that to FinalPDF.
            // Each sheet starts on a new page. A sheet's drawing images come first at half their
            // pixel size, followed by a page break, and then a table of its cell values. A sheet
            // whose rows contain no cells adds no content.
            if (!File.Exists(TempExcelPDF))
            {
                FileStream fs = File.Create(TempExcelPDF);
                fs.Close();
            }
            PdfDocument generatedPdfDoc = new PdfDocument(new PdfWriter(TempExcelPDF));
            Document document = new Document(generatedPdfDoc);
            var isImageAdded = false;
            var isAreaBreakAdded = false;
            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(fileName, false))
            {

                WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;
                Sheets sheets = spreadsheetDocument.WorkbookPart.Workbook.Sheets;
                foreach (Sheet sheet in sheets)
                {
                    // The flag is set after the first sheet, so the break goes before every sheet
                    // except the first.
                    if (isAreaBreakAdded)
                        document.Add(new AreaBreak(AreaBreakType.NEXT_PAGE));
                    isAreaBreakAdded = true;

                    string relationshipId = sheet.Id.Value;
                    WorksheetPart worksheetPart = (WorksheetPart)spreadsheetDocument.WorkbookPart.GetPartById(relationshipId);
                    Worksheet workSheet = worksheetPart.Worksheet;
                    SheetData sheetdata = workSheet.GetFirstChild<SheetData>();
                    IEnumerable<Row> rows = sheetdata.Descendants<Row>();
                    int maxCell = 0;
                    // The table's column count is the largest number of stored cells in any row.
                    // For example, rows holding 3, 5 and 2 cells give 5 columns.
                    foreach (Row row in rows)
                    {
                        if (row.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>().Count() > maxCell)
                            maxCell = row.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>().Count();
                    }
                    if(maxCell != 0)
                    {
                        iText.Layout.Element.Table table = new iText.Layout.Element.Table(maxCell);
                        // The table is half the page width, and iText fills it left to right in
                        // rows of maxCell cells, taking cells in the order they are added below.
                        table.SetWidth(iText.Layout.Properties.UnitValue.CreatePercentValue(50));
                        isImageAdded = false;
                        if (workSheet.WorksheetPart.DrawingsPart != null)
                        {
                            foreach (ImagePart imagePart in workSheet.WorksheetPart.DrawingsPart.ImageParts)
                            {
                                String imageId = workSheet.WorksheetPart.DrawingsPart.GetIdOfPart(imagePart);
                                Stream stream = imagePart.GetStream();
                                long length = stream.Length;
                                byte[] filebytes = new byte[length];
                                stream.Read(filebytes, 0, (int)length);
                                string base64String = Convert.ToBase64String(filebytes);
                                Paragraph paragraph = new Paragraph();
                                iText.Layout.Element.Image pdfImg = new iText.Layout.Element.Image(ImageDataFactory.Create(filebytes));
                                // Images are scaled to half their intrinsic width and height.
                                pdfImg.SetWidth(pdfImg.GetImageWidth() / 2);
                                pdfImg.SetHeight(pdfImg.GetImageHeight() / 2);
                                paragraph.Add(pdfImg);
                                document.Add(paragraph);
                                isImageAdded = true;
                            }
                        }
                        // A page break separates a sheet's images from its table only when the
                        // sheet has both.
                        if (rows.Count() > 0 & isImageAdded)
                            document.Add(new AreaBreak(AreaBreakType.NEXT_PAGE));
                        foreach (Row row in rows)
                        {
                            foreach (DocumentFormat.OpenXml.Spreadsheet.Cell cell in row.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>())
                            {
                                // Each stored cell becomes one padded, centred table cell; cells
                                // absent from the sheet XML add nothing.
                                var cellValue = GetCellValue(spreadsheetDocument, cell);
                                iText.Layout.Element.Cell tableCell = new iText.Layout.Element.Cell();
                                tableCell.Add(new Paragraph(cellValue));
                                tableCell.SetPadding(3);
                                tableCell.SetHorizontalAlignment(HorizontalAlignment.CENTER);
                                table.AddCell(tableCell);
                            }
                        }
                        document.Add(table);
                    }
                }
                // Both documents are closed inside the using block, before MergePDF reads the
                // file.
                document.Close();
                generatedPdfDoc.Close();
            }
            MergePDF(TempExcelPDF);
            return 0;
        }

        //Get CELL Data
        private static string GetCellValue(SpreadsheetDocument document, DocumentFormat.OpenXml.Spreadsheet.Cell cell)
        {
            // Returns the display text of a cell. Shared strings are looked up by index in the
            // shared string table, and inline strings are returned as they are. A styled numeric
            // value is formatted with its custom number format when that format contains '0' or
            // '#'. Everything else returns the raw stored value.
            SharedStringTablePart stringTablePart = document.WorkbookPart.SharedStringTablePart;
            string value = "";
            if (cell.CellValue != null)
                value = cell.CellValue.InnerXml;
            var cellFormats = document.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats;
            var numberingFormats = document.WorkbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats;
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
            {
                // For a shared string, the stored value is the 0-based index into the shared
                // string table.
                return stringTablePart.SharedStringTable.ChildElements[Int32.Parse(value)].InnerText;
            }
            if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
                return cell.InlineString.InnerText;

            // A cell without a style index needs no format lookup, so its raw value is returned.
            if (cell.StyleIndex == null) return value;

            var cellFormatIndex = (int)cell.StyleIndex.Value;
            // StyleIndex is a position in the stylesheet's cellXfs list.
            var cellFormat = (CellFormat)cellFormats.ElementAt(cellFormatIndex);

            if (cellFormat.NumberFormatId != null)
            {

                NumberingFormat format;

                try
                {
                    var numberFormatId = cellFormat.NumberFormatId.Value;
                    // Single throws when the id matches no custom format, for example a built-in
                    // id. Cast also throws when the workbook has no numFmts element at all. Both
                    // cases are caught below and leave format as null.
                    format = numberingFormats.Cast<NumberingFormat>().Single(f => f.NumberFormatId.Value == numberFormatId);
                }
                catch (Exception)
                {
                    format = null;
                }

                // A number is shown through its format where that has digit placeholders; other formats
                // (dates, times, text) leave the stored value as it is.
                if (format != null && format.FormatCode.Value.IndexOfAny(new[] { '0', '#' }) > -1
                    && double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
                    value = number.ToString(format.FormatCode.Value);

            }

            return value;
        }

        //Merge PPT
        private static int MergePPT(string fileName)
        {
            // Renders each slide of a .pptx onto its own page of TempPPTPDF and appends the result
            // to FinalPDF. Each item from GetAllTextInSlide is "kind~$content". A title is 18pt
            // and centred, a subtitle and unlabelled text are 12pt, notes are 8pt, and a picture
            // is decoded from base64 and drawn at half size. A missing presentation part or slide
            // list returns -1 without merging.
            if (!File.Exists(TempPPTPDF))
            {
                FileStream fs = File.Create(TempPPTPDF);
                fs.Close();
            }
            PdfDocument generatedPdfDoc = new PdfDocument(new PdfWriter(TempPPTPDF));
            Document document = new Document(generatedPdfDoc);
            using (PresentationDocument presentationDocument = PresentationDocument.Open(fileName, false))
            {
                PresentationPart presentationPart = presentationDocument.PresentationPart;
                // Verify that the presentation part and presentation exist.
                if (presentationPart == null || presentationPart.Presentation == null)
                {
                    document.Close();
                    return -1;
                }
                // Get the Presentation object from the presentation part.
                Presentation presentation = presentationPart.Presentation;
                // Verify that the slide ID list exists.
                if (presentation.SlideIdList == null)
                {
                    document.Close();
                    return -1;
                }
                // Get the collection of slide IDs from the slide ID list.
                DocumentFormat.OpenXml.OpenXmlElementList slideIds = presentation.SlideIdList.ChildElements;
                for (int i = 0; i < slideIds.Count; i++)
                {
                    String slideRelationshipId = (slideIds[i] as SlideId).RelationshipId;
                    SlidePart slidePart = (SlidePart)presentationPart.GetPartById(slideRelationshipId);

                    String[] texts = GetAllTextInSlide(slidePart);

                    // Every slide after the first starts a new page, even when the previous slide
                    // produced no content.
                    if (i > 0 && document != null)
                        document.Add(new AreaBreak(AreaBreakType.NEXT_PAGE));
                        
                    if(texts != null)
                    {
                        foreach (String text in texts)
                        {
                            var paragraph = new Paragraph();
                            // Only the first two fields of the split are read; a kind not listed
                            // below adds an empty paragraph.
                            var textdata = text.Split(new string[] { "~$" }, StringSplitOptions.None);
                            iText.Layout.Element.Image pdfImg;
                            if (textdata[0] == "title")
                            {
                                paragraph.SetFontSize(18);
                                paragraph.SetHorizontalAlignment(HorizontalAlignment.CENTER);
                                paragraph.SetTextAlignment(TextAlignment.CENTER);
                                paragraph.Add(textdata[1]);
                            }
                            else if (textdata[0] == "subtitle")
                            {
                                paragraph.SetFontSize(12);
                                paragraph.Add(textdata[1]);
                            }
                            else if (textdata[0] == "picture")
                            {
                                byte[] filebytes = Convert.FromBase64String(textdata[1]);
                                pdfImg = new iText.Layout.Element.Image(ImageDataFactory.Create(filebytes));
                                pdfImg.SetWidth(pdfImg.GetImageWidth() / 2);
                                pdfImg.SetHeight(pdfImg.GetImageHeight() / 2);
                                paragraph.Add(pdfImg);
                            }                                        
                            else if (textdata[0] == "notes")
                            {
                                paragraph.SetFontSize(8);
                                paragraph.Add(textdata[1]);
                            }
                            else if (textdata[0] == "")
                            {
                                paragraph.SetFontSize(12);
                                paragraph.Add(textdata[1]);
                            }                                        
                            document.Add(paragraph);
                        }
                    }
                }
                document.Close();
                generatedPdfDoc.Close();
            }
            MergePDF(TempPPTPDF);
            return 0;
        }

        // Get all the text in a slide.
        public static String[] GetAllTextInSlide(SlidePart slidePart)
        {
            // Collects a slide's content as "kind~$content" strings, in order: text paragraphs,
            // then the notes text, then each image part as base64. The kind comes from
            // IsTitleShape. It returns null, not an empty array, when nothing was collected, and
            // MergePPT checks for that.
            if (slidePart == null)
            {
                throw new ArgumentNullException("slidePart");
            }
            // Declare a paragraph collection the holds the text ans slide text.
            LinkedList<String> paragraphs = new LinkedList<String>();

            // Get all the paragraphs in the slide.
            if (slidePart.Slide != null)
            {
                foreach (DocumentFormat.OpenXml.Drawing.Paragraph paragraph in slidePart.Slide.Descendants<DocumentFormat.OpenXml.Drawing.Paragraph>())
                {
                    // Create a new string builder.
                    StringBuilder paragraphText = new StringBuilder();

                    foreach (DocumentFormat.OpenXml.Drawing.Text text in paragraph.Descendants<DocumentFormat.OpenXml.Drawing.Text>())
                    {
                        paragraphText.Append(text.Text);
                    }

                    // Paragraphs without text are skipped. The cast requires each paragraph's
                    // grandparent to be a presentation Shape, since the shape's placeholder type
                    // is what labels the paragraph.
                    if (paragraphText.Length > 0)
                        // Add each paragraph to the linked list.
                        paragraphs.AddLast(IsTitleShape((Shape)paragraph.Parent.Parent) + "~$" + paragraphText.ToString());
                    
                }
                //Get notes
                if(slidePart.Slide.SlidePart.NotesSlidePart != null)
                {
                    string slideNote = slidePart.Slide.SlidePart.NotesSlidePart.NotesSlide.InnerText;
                    // The whole notes slide contributes one entry made of its concatenated inner
                    // text.
                    paragraphs.AddLast("notes~$" + slideNote);
                }
               
                //Get images
                if (slidePart.Slide.SlidePart.ImageParts != null && slidePart.Slide.SlidePart.ImageParts.Count() > 0)
                {
                    foreach (var part in slidePart.Slide.SlidePart.ImageParts.ToArray())
                    {
                        MemoryStream stream = new MemoryStream();
                        CopyStream(part.GetStream(), stream);
                        byte[] filebytes = stream.ToArray();
                        string base64String = Convert.ToBase64String(filebytes);
                        paragraphs.AddLast("picture~$" + base64String);
                    }
                }
            }
            if(paragraphs.Count > 0)
                return paragraphs.ToArray();

            return null;
        }

        private static void CopyStream(Stream input, Stream output)
        {
            // Copies input to output in 16 KB chunks until Read returns 0; neither stream is
            // rewound or closed here.
            byte[] buffer = new byte[16 * 1024]; // Fairly arbitrary size
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
        

        private static string IsTitleShape(Shape shape)
        {
            // Maps a shape's placeholder type to the label MergePPT styles by. Centred title and
            // title give "title", subtitle gives "subtitle", picture gives "picture", and any
            // other type also gives "subtitle". A shape with no placeholder, or a placeholder
            // without a type, gives "", which MergePPT renders as 12pt body text.
            var placeHolderShape = shape.NonVisualShapeProperties
                .ApplicationNonVisualDrawingProperties
                .GetFirstChild<PlaceholderShape>();

            if (placeHolderShape != null && placeHolderShape.Type != null &&
                 placeHolderShape.Type.HasValue)
            {
                switch ((PlaceholderValues)placeHolderShape.Type)
                {
                    case PlaceholderValues.CenteredTitle:
                    case PlaceholderValues.Title:
                        return "title";
                    case PlaceholderValues.SubTitle:
                        return "subtitle";
                    case PlaceholderValues.Picture:
                        return "picture";
                    default:
                        return "subtitle";
                }
            }
            return "";
        }

        public static void WriteLog(string[] msg)
        {
            // Appends one line to the log: a timestamp, then each message preceded by two spaces.
            // The file is opened and closed on every call, and AppendText throws when the logs
            // folder does not exist.
            var dt = DateTime.Now.ToString("MM-dd-yyyy h:mm:ss:ff") + " ";
            using (StreamWriter logFile = System.IO.File.AppendText(LogFilePath))
            {
                foreach (string message in msg)
                    dt = dt + "  " + message;
                logFile.WriteLine(dt);
            }
        }

        //Read Base64 File
        private static string[] ReadBase64()
        {
            // Returns the first line of the request file split on "@#$%^". A missing or empty file
            // yields {""}, whose length of 1 the callers treat as too few fields.
            string[] returnStr = new string[] { "" };
            if (!File.Exists(TempBase64File))
                return returnStr;
            var base64File = File.ReadAllLines(TempBase64File);
            if (base64File.Length > 0)
            {
                return base64File[0].Split(new string[] { "@#$%^" }, StringSplitOptions.None);
            }
            return returnStr;
        }

        //Read Base64 File
        private static string[] ReadMultiLineBase64()
        {
            // Records come from the first line only, split on "####". A missing or empty file
            // yields {""}, which callers skip as blank.
            string[] returnStr = new string[] { "" };
            if (!File.Exists(TempBase64File))
                return returnStr;
            var base64File = File.ReadAllLines(TempBase64File);
            if (base64File.Length > 0)
            {
                return base64File[0].Split(new string[] { "####" }, StringSplitOptions.None);
            }
            return returnStr;
        }

        //Read existing Scan File
        public static string[] ReadScanFile()
        {
            // Returns the first line of ScanFile split on ','. A line written with a leading comma
            // yields an empty first element, which callers skip.
            string[] returnStr = new string[] { "" };
            WriteLog(new string[] { "workingFolder :  ", workingFolder, ScanFile });
            if (!File.Exists(ScanFile))
                return returnStr;
            var existingScanFile = File.ReadAllLines(ScanFile);
            if (existingScanFile.Length > 0)
            {

                WriteLog(new string[] { "ReadScanFile : fileContent : ", existingScanFile[0] });
                return existingScanFile[0].Split(new string[] { "," }, StringSplitOptions.None);
            }
            WriteLog(new string[] { "ReadScanFile : No content in file : " });
            return returnStr;
        }

        //Read Main ScanFile
        public static string[] ReadMainScanFile()
        {
            // Same shape as ReadScanFile, but for the "page:path" index. A missing or empty file
            // yields {""}.
            string[] returnStr = new string[] { "" };
            if (!File.Exists(ScanIndexFile))
                return returnStr;
            var existingScanFile = File.ReadAllLines(ScanIndexFile);
            if (existingScanFile.Length > 0)
            {
                return existingScanFile[0].Split(new string[] { "," }, StringSplitOptions.None);
            }
            WriteLog(new string[] { "ReadMainScanFile : No content in file : " });
            return returnStr;
        }

        private static void setOutputPath()
        {
        }

        /// <summary>
        /// Publishes a file through the local server and records its link. When pageNo is given,
        /// the file becomes the path of the pageNo-th live index entry, counted from 1. The server
        /// is stopped, the uploads folder under the current working directory is created or
        /// emptied, any old copy of the target is deleted, and the server is restarted. A single
        /// "link&amp;&amp;&amp;&amp;count" line is then written to OutputPDFPath.
        /// </summary>
        private static void UploadOutputFile(string FileToUpload, string pageNo="")
        {
            try
            {

                var existingScan = ReadMainScanFile();

                //Read Current Scanned records
                var scannedImages = ReadScanFile();

                var alreadyExistingScannedCount = 0;

                //remove files that were already scanned
                for (var i = 0; i < scannedImages.Length; i++)
                {
                    if (scannedImages[i].Trim() == "")
                        continue;

                    int existingCount = 0;
                    bool isAlreadyExists = false;
                    for (var j = 0; j < existingScan.Length; j++)
                    {
                        if (existingScan[j] == "" || existingScan[j] == "COMPLETE")
                            continue;

                        if (scannedImages[i].Trim() == existingScan[j].Split(':')[1].Trim())
                            isAlreadyExists = true;

                        existingCount++;
                    }
                    alreadyExistingScannedCount = existingCount;
                    break;
                }

                if (pageNo != "" )
                { 
                    existingScan = ReadMainScanFile();
                    var countVar = 0;
                    for (int i = 0; i < existingScan.Length; i++)
                    {
                        if (existingScan[i] != "" && existingScan[i] != "COMPLETE")
                        {
                            countVar++;
                            // int.Parse throws for a non-numeric pageNo, and the catch below logs
                            // and rethrows that.
                            if (countVar == int.Parse(pageNo))
                                FileToUpload = existingScan[i].Split(':')[1];

                        }
                    }                    
                }
                    
                StopLocalServer();
                //Create a upload directory for local server
                if (!System.IO.Directory.Exists(Directory.GetCurrentDirectory() + "\\uploads"))
                {
                    WriteLog(new string[] { "UploadOutputFile : Creating uploads directory " });
                    System.IO.Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\uploads");
                }
                else if (alreadyExistingScannedCount == 0)
                {
                    WriteLog(new string[] { "UploadOutputFile : Clear all old files befor uploading files for new scan " });
                    //Remove the file
                    string[] filePaths = System.IO.Directory.GetFiles(Directory.GetCurrentDirectory() + "\\uploads");
                    foreach (string t in filePaths)
                    {
                        System.IO.File.Delete(t);
                    }
                }
                string destFilePath = Directory.GetCurrentDirectory() + "\\uploads\\" + FileToUpload;
                WriteLog(new string[] { "UploadOutputFile : destFilePath : ", destFilePath });
                // A failed delete of the old copy is ignored so the restart still happens.
                try { System.IO.File.Delete(destFilePath); }catch { }                
                StartServer();
                
                // The file is emptied and then appended to, so it ends up holding only this one
                // link line.
                System.IO.File.WriteAllText(OutputPDFPath, string.Empty);
                using (StreamWriter outputFile = System.IO.File.AppendText(OutputPDFPath))
                {
                    var content = "http://127.0.0.1:5050/" + FileToUpload + "&&&&";
                    // For a PDF, the count is its page count; GetPDFPages returns 0 when that path
                    // does not exist. For other files, the count is the number of live index
                    // entries.
                    if (FileToUpload.IndexOf(".pdf") > -1)
                    {
                        content = content + GetPDFPages(FileToUpload);
                    }
                    else
                    {

                        var pageNosUploaded = 0;
                        for (int i = 0; i < existingScan.Length; i++)
                        {
                            if (existingScan[i] != "" && existingScan[i] != "COMPLETE")
                                pageNosUploaded++;
                        }
                        content = content + pageNosUploaded;
                    }

                    WriteLog(new string[] { "UploadOutputFile : content : ", content });
                    outputFile.WriteLine(content);
                }
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "UploadOutputFile :Error uplaoding file to server : ", ex.Message ,ex.StackTrace});
                throw;
            }
        }

        private static void DeleteOldOutputFile()
        {
            // For each non-blank saved link, posts the link text as the request body to
            // "deletefile.php" under the client base URL, then empties the link file. The base URL
            // must end with a separator because the name is appended directly. On any error, the
            // exception is logged and rethrown and the link file is left as it was.
            try
            {
                if (!System.IO.File.Exists(OutputPDFPath))
                    return;
                //Delete existing file
                var oldFiles = System.IO.File.ReadAllLines(OutputPDFPath);
                foreach (var oldoutput in oldFiles)
                {
                    if (oldoutput.Trim() == "")
                        continue;
                    WriteLog(new string[] { "DeleteOldOutputFile : link : ", oldoutput });

                    var clienturl = ReadClientURL();

                    WebClient client = new WebClient();

                    WriteLog(new string[] { "DeleteOldOutputFile : Preparing to delete old output file : ", clienturl });

                    var servicePath = clienturl + @"deletefile.php";

                    string content = client.UploadString(servicePath, oldoutput);
                }
                System.IO.File.WriteAllText(OutputPDFPath, string.Empty);
            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "DeleteOldOutputFile : Error deleting old output file : ", ex.StackTrace });
                throw;
            }
        }

        private static void WriteResultToFile(DataTable results, string status, string message = "")
        {
            // Appends the status line. For FAILURE, it adds the message and returns, and leaving
            // the using block skips the upload. For SUCCESS, it writes the column names and then
            // one line per row, each field followed by "!@#". Columns Id and Name give
            // "Id!@#Name!@#". A database NULL prints as an empty field, because DBNull's text is
            // empty.
            var row = "";
            var rowval = "";
            using (StreamWriter outputFile = System.IO.File.AppendText(QueryResultPath))
            {
                outputFile.WriteLine(status);
                if (status == "FAILURE")
                {
                    outputFile.WriteLine(message);
                    return;
                }   
                foreach(DataColumn col in results.Columns)
                {
                    row = row + col.ColumnName + "!@#";
                }
                outputFile.WriteLine(row);
                foreach (DataRow rw in results.Rows)
                {
                    rowval = "";
                    foreach (DataColumn col in results.Columns)
                    {
                        rowval = rowval + rw[col.ColumnName]?.ToString() + "!@#";
                    }
                    outputFile.WriteLine(rowval);
                }
            }

            // Only a successful result reaches this call, which publishes the result file.
            UploadOutputFile(QueryResultPath);
        }

        private static void WriteMainScanFile(int pagesBeforeMerge)
        {
            // Appends index entries for scanned images that the index does not hold yet, numbering
            // them on from pagesBeforeMerge. For example, with 3 pages already merged, ScanFile
            // "a,b,c" and a already indexed, this appends ",4:b,5:c". Writing without a newline
            // keeps the index on its single line.
            var scannedImages = ReadScanFile();
            var existingScan = ReadMainScanFile();
            var content = "";

            var pageNo = 1;
            var isExists = false;

            
            WriteLog(new string[] { "WriteMainScanFile : pagesBeforeMerge :", pagesBeforeMerge.ToString() });
            using (StreamWriter outputFile = System.IO.File.AppendText(ScanIndexFile))
            {
                for (var i=0;i< scannedImages.Length;i++)
                {
                    if (scannedImages[i] == "" || scannedImages[i] == "COMPLETE")
                        continue;

                    isExists = false;
                    for (var j = 0; j < existingScan.Length; j++)
                    { 
                        if (existingScan[j] == "")
                            continue;
                        // An image counts as already indexed when it matches the path field of any
                        // non-blank entry.
                        if (scannedImages[i].Trim() == existingScan[j].Split(':')[1].Trim())
                            isExists = true;
                    }
                    if (!isExists)
                    {
                        content = "," + (pagesBeforeMerge + pageNo) + ":" + scannedImages[i];
                        outputFile.Write(content);
                        WriteLog(new string[] { "WriteMainScanFile : msgtxt :", content });

                        // Only new entries advance the number, so numbering has no gaps.
                        pageNo = pageNo + 1;
                    }
                }
            }
        }

        public static void UpdateMainScanFile(int removedPageNo, string action, int FromPage = 0, int ToPage = 0, int NoOfPages=0 ) 
        {
            // The published link no longer matches the edited document, so it is cleared before
            // any change.
            if (File.Exists(OutputPDFPath))
                File.WriteAllText(OutputPDFPath, string.Empty);

            if (!System.IO.File.Exists(ScanIndexFile))
                return;

            string[] scannedImages = new string[] { "" };
            string[] scanFileImages = new string[] { "" };
            var indexFile = System.IO.File.ReadAllLines(ScanIndexFile);
            if (indexFile.Length > 0)
            {
                scannedImages = indexFile[0].Split(new string[] { "," }, StringSplitOptions.None);
            }

            // REMOVE blanks the entry whose page equals removedPageNo, drops its path from
            // ScanFile, and shifts every later page number down by one. For example,
            // ",1:a,2:b,3:c" with page 2 removed becomes ",1:a,2:c", and b leaves ScanFile.
            if(action == "REMOVE")
            {
                WriteLog(new string[] { "UpdateMainScanFile : fileContent length: ", indexFile.Length.ToString(), ", removedPageNo :", removedPageNo.ToString() });
                // The scan file is written back below even when no index entry has that page number
                scanFileImages = ReadScanFile();
                for (var i = scannedImages.Length - 1; i >= 0; i--)
                {
                    if (scannedImages[i].Trim() == "")
                        continue;

                    string[] imagesplit = scannedImages[i].Split(new string[] { ":" }, StringSplitOptions.None);
                    if (imagesplit.Length > 0 )
                    {
                        if(imagesplit[0].Trim() != "")
                        {
                            // int.Parse throws on a non-numeric page field, and the exception
                            // propagates to the caller.
                            if (int.Parse(imagesplit[0]) == removedPageNo)
                            {
                                scannedImages[i] = "";
                                WriteLog(new string[] { "UpdateMainScanFile : imagesplit[0], imagesplit[1] : ", imagesplit[0], imagesplit[1] });

                                var scanFileLines = System.IO.File.ReadAllLines(ScanFile);
                                if (scanFileLines.Length > 0)
                                {
                                    scanFileImages = scanFileLines[0].Split(new string[] { "," }, StringSplitOptions.None);
                                    for (var j = scanFileImages.Length - 1; j >= 0; j--)
                                    {
                                        if (scanFileImages[j].Trim() == "")
                                            continue;
                                        if (scanFileImages[j].Trim() == imagesplit[1].Trim())
                                            scanFileImages[j] = "";
                                    }
                                }
                            }
                            else if (int.Parse(imagesplit[0]) > removedPageNo)
                            {
                                scannedImages[i] = (int.Parse(imagesplit[0]) - 1).ToString()  + ":" + imagesplit[1];
                            }
                        }
                    }
                }
                                
                WriteLog(new string[] { "UpdateScanFile : Update complete, writing updated list" });

                // ScanFile is rewritten as ",path" entries, with blanked and "COMPLETE" entries
                // left out.
                File.WriteAllText(ScanFile, string.Empty);
                //write updated lines as newly scanned file again
                using (StreamWriter outputFile = System.IO.File.AppendText(ScanFile))
                {
                    for (var i = 0; i < scanFileImages.Length; i++)
                    {
                        WriteLog(new string[] { "UpdateScanFile : scanFileImages[i] :", scanFileImages[i] });
                        if (scanFileImages[i].Trim() != "" && scanFileImages[i] != "COMPLETE")
                        {
                            var content = "," + scanFileImages[i];
                            outputFile.Write(content);
                        }
                    }
                }
            }else if (action == "REORDER")
            {
                WriteLog(new string[] { "UpdateMainScanFile : FromPage :ToPage, NoOfPages ", FromPage.ToString(), ToPage.ToString(), NoOfPages.ToString() });
                // REORDER works on positions in the split array. The leading comma puts an empty
                // element at index 0, so position k is the k-th entry. For each j, the entries at
                // FromPage+j-1 and ToPage+j-1 exchange paths and keep their page numbers. With
                // ",1:a,2:b,3:c", FromPage 1, ToPage 3 and NoOfPages 1, the index becomes
                // ",1:c,2:b,3:a".
                for (var j = 1; j <= NoOfPages; j++)
                {
                    string[] fromPages = new string[] { };
                    string[] toPages = new string[] { };
                    // The scan guards against positions past the end, which leave the
                    // corresponding array empty.
                    for (var i = 0; i < scannedImages.Length; i++)
                    {
                        if (i == (FromPage + (j - 1)))
                            fromPages = scannedImages[FromPage + (j-1)].Split(new string[] { ":" }, StringSplitOptions.None);
                        if (i == (ToPage + (j - 1)))
                            toPages = scannedImages[ToPage + (j - 1)].Split(new string[] { ":" }, StringSplitOptions.None);
                    }
                    if (fromPages.Length > 0 && toPages.Length > 0)
                    {
                        scannedImages[FromPage + (j - 1)] = fromPages[0] + ":" + toPages[1];
                        scannedImages[ToPage + (j - 1)] = toPages[0] + ":" + fromPages[1];
                    }
                    else if (fromPages.Length > 0 && toPages.Length == 0)
                    {
                        scannedImages[FromPage + (j - 1)] = (ToPage + (j - 1)).ToString() + ":" + fromPages[1];
                    }
                }
            }

            WriteLog(new string[] { "UpdateMainScanFile : Update complete, writing updated list" });

            // The index is rewritten as one line of ",entry" items. Dropping blank entries here is
            // how REMOVE takes effect.
            File.WriteAllText(ScanIndexFile, string.Empty);
            //write updated lines as newly scanned file again
            using (StreamWriter outputFile = System.IO.File.AppendText(ScanIndexFile))
            {
                for (var i = 0; i < scannedImages.Length; i++)
                {
                    WriteLog(new string[] { "UpdateMainScanFile : scannedImages[i] :", scannedImages[i] });
                    if (scannedImages[i].Trim() != "" && scannedImages[i] != "COMPLETE")
                    {
                        var content = "," + scannedImages[i];
                        outputFile.Write(content);
                    }
                }
            }
        }

        private static void WriteDLLOutputFile(string content)
        {
            // The file is emptied and then appended to, so it holds only this content.
            if (File.Exists(DLLResultPath))
                File.WriteAllText(DLLResultPath, string.Empty);
            WriteLog(new string[] { "WriteDLLOutputFile : content :", content });
            using (StreamWriter outputFile = System.IO.File.AppendText(DLLResultPath))
            {
                outputFile.Write(content);
            }
        }

        private static string ReadClientURL()
        {
            // Returns the first line of the client URL file, or "" when it is missing or empty.
            if (!File.Exists(ClientURLFile))
                return "";
            var lines = File.ReadAllLines(ClientURLFile);
            if (lines.Length > 0)
            {   
                return lines[0];
            }
            return "";
        }

        public static int GetPDFPages(string PDFPath)
        {
            // Returns 0 for a missing file; otherwise it opens the PDF only to count its pages.
            if (!File.Exists(PDFPath))
                return 0;
            PdfReader reader = new PdfReader(PDFPath);
            PdfDocument sourcePdf = new PdfDocument(reader);
            var pageNo = sourcePdf.GetNumberOfPages();
            sourcePdf.Close();
            reader.Close();
            return pageNo;
        }

        private static void Delete0KBPDF()
        {
            // Only zero-length files are deleted, which keeps an empty leftover from being opened
            // as a PDF; files with content are kept.
            DeleteFile(FinalPDF);
            DeleteFile(FinalPDFCopy);
            DeleteFile(TempOutPDF);
            DeleteFile(TempReorderPDF);
            DeleteFile(TempWordPDF);
            DeleteFile(TempExcelPDF);
            DeleteFile(TempPPTPDF);
        }

        private static void DeleteFile(string FileName)
        {
            // The FileInfo is checked for existence before Length is read, because Length throws
            // for a missing file.
            FileInfo fi = new FileInfo(FileName);
            if (fi.Exists)
            { 
                if (fi.Length == 0)
                {
                    WriteLog(new string[] { "Delete0KBPDF : PDF with 0KB : ", FileName });
                    fi.Delete();
                }
            }
            
        }

        private static void UploadFirstScanFile()
        {
            // Clears the published link; the loop below only splits the first live index entry.
            if (File.Exists(OutputPDFPath))
                File.WriteAllText(OutputPDFPath, string.Empty);

            var existingScan = ReadMainScanFile();
            for (int i = 0; i < existingScan.Length; i++)
            {
                if (existingScan[i] != "" && existingScan[i] != "COMPLETE")
                {
                    var msgtxt = existingScan[i].Split(':');
                    break;
                }
            }
        }
        public static void RemovePDFPage(string fileName, int pageNo)
        {
            // Removes the 1-based page pageNo from the given PDF. A single-page file is deleted
            // outright. A pageNo outside the range copies every page unchanged. The result is
            // written to TempReorderPDF, copied over the original with overwrite, and the temp is
            // deleted.
            var singlePage = 1;
            WriteLog(new string[] { "RemovePDFPage", pageNo.ToString(), fileName });
            if (File.Exists(fileName))
            { 
                PdfReader pdfReader = new PdfReader(fileName);
                PdfDocument sourcePdfDoc = new PdfDocument(pdfReader);
                if(sourcePdfDoc.GetNumberOfPages() == singlePage)
                {
                    sourcePdfDoc.Close();
                    pdfReader.Close();
                    WriteLog(new string[] { "RemovePDFPage", "Deleting all pages." });
                    File.Delete(fileName);
                    return;
                }

                PdfWriter pdfWriter = new PdfWriter(TempReorderPDF);

                PdfDocument destPdfDoc = new PdfDocument(pdfWriter);

                sourcePdfDoc.GetPage(1).CopyTo(destPdfDoc);

                List<int> listOfPageNo = new List<int>();

                for (int i = 1; i <= sourcePdfDoc.GetNumberOfPages(); i++)
                {
                    if (i != pageNo)
                        listOfPageNo.Add(i);
                }

                sourcePdfDoc.CopyPagesTo(listOfPageNo, destPdfDoc);
                sourcePdfDoc.Close();
                destPdfDoc.Close();

                File.Copy(TempReorderPDF, fileName, true);
                File.Delete(TempReorderPDF);
            }else
            {
                WriteLog(new string[] { "RemovePDFPage : PDf file does not exist " });
            }
        }

        public static void RotatePDFPage(string fileName, int pageNo)
        {            
            // Adds 90 degrees to the rotation of one page, or of every page when pageNo is -1, so
            // 90 becomes 180. The rotation is set on the source pages, which are then copied to
            // TempReorderPDF and written back over the file.
            WriteLog(new string[] { "RotatePDFPage", pageNo.ToString(), fileName });
            if (File.Exists(fileName))
            {
                PdfReader pdfReader = new PdfReader(fileName);
                PdfDocument sourcePdfDoc = new PdfDocument(pdfReader);

                PdfWriter pdfWriter = new PdfWriter(TempReorderPDF);

                PdfDocument destPdfDoc = new PdfDocument(pdfWriter);
                WriteLog(new string[] { "RotatePDFPage : total pages ", sourcePdfDoc.GetNumberOfPages().ToString() });
                if (pageNo == -1)
                {
                    int numberOfPages = sourcePdfDoc.GetNumberOfPages();
                    for (int i = 1; i <= numberOfPages; i++)
                    {
                        PdfPage page = sourcePdfDoc.GetPage(i);
                        int rotation = page.GetRotation();
                        sourcePdfDoc.GetPage(i).SetRotation(rotation + 90);
                    }
                }
                else
                {
                    PdfPage page = sourcePdfDoc.GetPage(pageNo);
                    int rotation = page.GetRotation();
                    WriteLog(new string[] { "RemovePDFPage : rotation ", rotation.ToString() });
                    sourcePdfDoc.GetPage(pageNo).SetRotation(rotation + 90);
                }
                List<int> listOfPageNo = new List<int>();

                for (int i = 1; i <= sourcePdfDoc.GetNumberOfPages(); i++)
                    listOfPageNo.Add(i);

                sourcePdfDoc.CopyPagesTo(listOfPageNo, destPdfDoc);
                sourcePdfDoc.Close();
                destPdfDoc.Close();

                File.Copy(TempReorderPDF, fileName, true);
                File.Delete(TempReorderPDF);
            }
            else
            {
                WriteLog(new string[] { "RotatePDFPage : PDf file does not exist " });
            }
        }

        public static int CombineToPDF(List<PDFPage> PageNavigationIndex)
        {
            // Rebuilds FinalPDF from an ordered list of entries. A name without ".PDF", in any
            // case, is taken as an image and gets a page sized to it, while a PDF name contributes
            // only its page PageNo. FinalPDF is deleted up front and replaced from TempOutPDF only
            // once the whole list succeeds.
            WriteLog(new string[] { "CombineToPDF : started" });
            try
            {

                if (File.Exists(TempOutPDF))
                    File.Delete(TempOutPDF);
                
                if(File.Exists(FinalPDF))
                    File.Delete(FinalPDF);

                if (!File.Exists(TempOutPDF))
                {
                    FileStream fs = File.Create(TempOutPDF);
                    fs.Close();
                }

                PdfWriter pdfWriter = new PdfWriter(TempOutPDF);
                PdfDocument pdfOut = new PdfDocument(pdfWriter);
                Document doc = new Document(pdfOut);

                PdfMerger merger = new PdfMerger(pdfOut);
                // With automatic closing off, each source is closed explicitly right after its
                // merge.
                merger.SetCloseSourceDocuments(false);

                for (int i=0;i<PageNavigationIndex.Count; i++)
                {

                    var filedata = PageNavigationIndex.ElementAt(i);
                    WriteLog(new string[] { "CombineToPDF : fileName : ", filedata.PageName , " Page No : ", filedata.PageNo.ToString() });
                    if (filedata.PageName.ToUpper().IndexOf(".PDF")== -1)
                    {
                        WriteLog(new string[] { "CombineToPDF : adding image : legal height ", PageSize.LEGAL.GetHeight().ToString() });
                        ImageData imgdata = ImageDataFactory.Create(filedata.PageName);
                        iText.Layout.Element.Image pdfImg = new iText.Layout.Element.Image(imgdata);
                        pdfImg.SetHorizontalAlignment(HorizontalAlignment.CENTER);

                        Style style = new Style();
                        style.SetVerticalAlignment(VerticalAlignment.MIDDLE);
                        style.SetHorizontalAlignment(HorizontalAlignment.CENTER);
                        pdfImg.AddStyle(style);
                        if (pdfImg.GetImageWidth() > pdfImg.GetImageHeight())
                        {
                            // For a wide image, the page is sized before the rotation as width =
                            // image height + 30 and height = image width + 5, and Rotate swaps the
                            // two. An 800x600 image gives 630x805, rotated to 805x630.
                            PageSize pageSize = new PageSize(PageSize.LEGAL.GetWidth(), PageSize.LEGAL.GetHeight());
                            pageSize.SetHeight(pdfImg.GetImageWidth() + 5);
                            pageSize.SetWidth(pdfImg.GetImageHeight() + 30);
                            pageSize = pageSize.Rotate();
                            WriteLog(new string[] { "CombineToPDF : width greater than height  ", pdfImg.GetImageHeight().ToString() });
                            WriteLog(new string[] { "CombineToPDF : size height  ", pageSize.GetHeight().ToString() });
                            // The first page is added straight to the PDF document. Later pages
                            // use a sized AreaBreak so the layout Document moves onto a new page
                            // of that size.
                            if (i == 0)
                            {
                                WriteLog(new string[] { "CombineToPDF : width greater than height : first page"});
                                pdfOut.AddNewPage(pageSize);
                            }   
                            else
                            {
                                WriteLog(new string[] { "CombineToPDF : width greater than height : next page" });
                                doc.Add(new AreaBreak(pageSize));
                            }                                
                            doc.Add(pdfImg);
                        }
                        else
                        {
                            // A tall or square image gets a page 10 wider than the image. Heights
                            // under 1000 are reduced by 35, so 600x900 gives 610x865, and larger
                            // heights stay unchanged.
                            PageSize pageSize = new PageSize(pdfImg.GetImageWidth() + 10, pdfImg.GetImageHeight()) ;

                            if(pdfImg.GetImageHeight() < 1000)
                                pageSize.SetHeight(pdfImg.GetImageHeight() - 35);
                            WriteLog(new string[] { "CombineToPDF : width less than height ", pdfImg.GetImageHeight().ToString() } );
                            WriteLog(new string[] { "CombineToPDF : size height  ", pageSize.GetHeight().ToString() });
                            if (i == 0)
                            {
                                WriteLog(new string[] { "CombineToPDF : width less than height : first page" });
                                pdfOut.AddNewPage(pageSize);
                            }                                
                            else
                            {
                                WriteLog(new string[] { "CombineToPDF : width less than height : next page" });
                                doc.Add(new AreaBreak(pageSize));
                            }
                            doc.Add(pdfImg);
                        }
                    }
                    else
                    {
                        WriteLog(new string[] { "CombineToPDF : adding pdf  : fileName : ", filedata.PageName, " Page No : ", filedata.PageNo.ToString() });
                        var sourcePdf = new iText.Kernel.Pdf.PdfDocument(new iText.Kernel.Pdf.PdfReader(filedata.PageName));

                        IList<int> pages = new List<int>();
                        pages.Add(filedata.PageNo);
                        merger.Merge(sourcePdf, pages);

                        sourcePdf.Close();
                        // Moves the layout Document past the merged page, so the next image lands
                        // after it.
                        doc.Add(new AreaBreak(AreaBreakType.LAST_PAGE));
                    }

                }
                doc.Close();
                pdfOut.Close();
                // The copy overwrites, and the temp file is deleted only after a successful copy.
                File.Copy(TempOutPDF, FinalPDF, true);
                File.Delete(TempOutPDF);

            }
            catch (Exception ex)
            {
                WriteLog(new string[] { "CombineToPDF : ", ex.Message, ex.StackTrace });
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Writes the single page pageno of source to dest at compression level 9, the highest
        /// deflate level. Exceptions, including a missing source, are logged and not rethrown.
        /// </summary>
        public static void ExtractRequestPage(string source, string dest, int pageno)
        {
            try
            {                
                WriteLog(new string[] { "ExtractRequestPage : source : dest : page no ::", source,dest,pageno.ToString() });
                if (!File.Exists(source))
                    throw new Exception("Requested file does not exist");

                PdfWriter pdfWriter = new PdfWriter(dest, new WriterProperties().SetCompressionLevel(9));             
                PdfDocument generatedOut = new PdfDocument(pdfWriter);

                PdfMerger merger = new PdfMerger(generatedOut);
                merger.SetCloseSourceDocuments(true);

                PdfDocument sourcePdf = new PdfDocument(new PdfReader(source));
                merger.Merge(sourcePdf, pageno, pageno);
                sourcePdf.Close();
                merger.Close();
                generatedOut.Close();
            }
            catch(Exception ex)
            {
                WriteLog(new string[] { "ExtractRequestPage : ", ex.Message, ex.StackTrace });
            }
        }
    }
}
