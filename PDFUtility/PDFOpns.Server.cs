using System.Diagnostics;
using System.IO;

namespace PDFUtility
{
    public partial class PDFOpns
    {
        // Starts the local server, CalneVia.exe, from the folder above PDFUtility.dll. Where the build put a copy of
        // the Mono runtime named CalneVia beside it, the server runs through that copy: under Mono a process is
        // named after the program file it runs, and StopLocalServer looks for "CalneVia".
        private static void StartServer()
        {
            string server = Path.GetFullPath(Path.Combine(workingFolder, "..", "CalneVia.exe"));
            string runtime = Path.ChangeExtension(server, null);
            WriteLog(new string[] { "StartServer : ", server });
            ProcessStartInfo start = File.Exists(runtime) ? new ProcessStartInfo(runtime, "\"" + server + "\"") : new ProcessStartInfo(server);
            start.UseShellExecute = false;
            start.WorkingDirectory = Path.GetDirectoryName(server);
            Process.Start(start);
        }
    }
}
