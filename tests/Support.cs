using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the built program from out/ as the scanning host does (the example ScanHost.exe), and makes and reads
/// the files that pass between them. Every test shares out/, so the tests run one at a time.
/// </summary>
static class Support
{
    public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
    public static readonly string Out = Path.Combine(Root, "out");
    public static readonly string Bin = Path.Combine(Out, "bin");
    public static readonly string Info = Path.Combine(Out, "info");
    public static readonly string Staging = Path.Combine(Out, "staging");
    public static readonly string Logs = Path.Combine(Out, "logs");
    public static readonly string OutPdf = Path.Combine(Staging, "out.pdf");
    public static readonly string Work = Path.Combine(Out, "testwork");
    public const string Server = "http://127.0.0.1:5050/";

    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "All.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

    /// <summary>A clean session: no staging or info files, an empty work folder.</summary>
    public static void NewSession()
    {
        foreach (var dir in new[] { Staging, Info, Work })
        {
            Directory.CreateDirectory(dir);
            foreach (var f in Directory.GetFiles(dir)) File.Delete(f);
        }
    }

    /// <summary>Calls a PDFOpns function through the example host; what it printed, or null for a void one.</summary>
    public static string Host(params object[] args)
    {
        var start = new ProcessStartInfo("mono", "ScanHost.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
        { WorkingDirectory = Bin, UseShellExecute = false, RedirectStandardOutput = true };
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (var p = Process.Start(start))
        {
            var line = p.StandardOutput.ReadLine();
            p.WaitForExit();
            return line?.Trim();
        }
    }

    public static void Base64(string line) => File.WriteAllText(Path.Combine(Info, "base64.txt"), line);

    /// <summary>Writes the fields of base64.txt, split by @#$%^ as ReadBase64 expects.</summary>
    public static void Fields(params string[] fields) => Base64(string.Join("@#$%^", fields));

    /// <summary>A PDF whose pages are told apart by their widths (their height is 500 pt).</summary>
    public static string Pdf(string name, params int[] widths)
    {
        var doc = new PdfDocument();
        foreach (var w in widths)
        {
            var page = doc.AddPage();
            page.Width = XUnit.FromPoint(w);
            page.Height = XUnit.FromPoint(500);
        }
        var path = Path.Combine(Work, name);
        doc.Save(path);
        return path;
    }

    public static string Image(string name, int width, int height, ImageFormat format)
    {
        var path = Path.Combine(Work, name);
        using (var bmp = new Bitmap(width, height))
        {
            using (var g = Graphics.FromImage(bmp)) g.Clear(Color.SteelBlue);
            bmp.Save(path, format);
        }
        return path;
    }

    public static PdfDocument Read(string path) => PdfReader.Open(path, PdfDocumentOpenMode.Import);

    public static int[] Widths(string path) => Read(path).Pages.Cast<PdfPage>().Select(p => (int)Math.Round(p.Width.Point)).ToArray();

    public static int[] Rotations(string path) => Read(path).Pages.Cast<PdfPage>().Select(p => p.Rotate).ToArray();

    public static bool HasImage(PdfPage page) => page.Resources.Elements.GetDictionary("/XObject")?.Elements.Count > 0;

    public static string Get(string url)
    {
        using (var client = new WebClient()) return client.DownloadString(url);
    }

    public static bool Answers() => Try(() => Get(Server + "resetstate")) != null;

    public static T Try<T>(Func<T> f) where T : class { try { return f(); } catch (WebException) { return null; } }

    /// <summary>Polls until the condition holds, for at most the given seconds.</summary>
    public static bool Within(int seconds, Func<bool> condition)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(250))
            if (condition()) return true;
        return condition();
    }

    /// <summary>Starts the local server the way the program does (StartLocalServer) unless it already answers.</summary>
    public static void EnsureServer()
    {
        if (Answers()) return;
        Assert.Equal("0", Host("StartLocalServer", 0));
        Assert.True(Within(20, Answers), "the local server did not answer");
    }
}
