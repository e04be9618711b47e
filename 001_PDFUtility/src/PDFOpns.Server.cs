using System.Diagnostics;
using System.IO;

namespace PDFUtility
{
    public partial class PDFOpns
    {
        // Starts the local server, CalneVia.exe, from the folder above PDFUtility.dll.
        private static void StartServer()
        {
            string server = Path.GetFullPath(Path.Combine(workingFolder, "..", "CalneVia.exe"));
            WriteLog(new string[] { "StartServer : ", server });
            Process.Start(new ProcessStartInfo(server) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(server) });
        }
    }
}
