/*
 * A plain data holder with no logic: two counts, a page offset, and text fields for status,
 * message, Base64 payloads and a version.
 */
namespace CalneVia
{
    class ResponseJSON
    {
        public int ScannedImages { get; set; }
        public int PDFPages { get; set; }
        public string Status { get; set; }
        public string PDFBase64 { get; set; }
        public string FileBase64 { get; set; }
        public string Message { get; set; }
        public int PageBeginsAt { get; set; }
        public string InstallerVersion { get; set; }

    }
}
