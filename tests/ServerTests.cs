/*
 * Tests the local HTTP server through its routes and the query job whose result it serves. Each
 * test gets a clean session, and the server is started through the host's StartLocalServer only if
 * it does not already answer. Named routes answer JSON carrying a Status field, and any other path
 * is treated as a file path to serve. The tests share one server process, so the stop/start test
 * must leave it running again.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static Support;

/// <summary>The local server, CalneVia, through its routes; started and stopped as PDFOpns does it.</summary>
public class ServerTests
{
    public ServerTests()
    {
        NewSession();
        EnsureServer();
    }

    /// <summary>
    /// Issues a GET on the route and parses the body as JSON. An error status throws WebException
    /// from Get.
    /// </summary>
    static JObject Call(string route) => JObject.Parse(Get(Server + route));

    /// <summary>
    /// Both paths are escaped, and the minimum box is fixed at 800×600.
    /// </summary>
    static string ScaleQuery(string source, string dest, int zoom) =>
        $"scalejpeg?sourcePath={Uri.EscapeDataString(source)}&destPath={Uri.EscapeDataString(dest)}&zoom={zoom}&minWidth=800&minHeight=600";

    [Fact]
    public void ResetStateAnswersTheServersProductVersion()
    {
        var version = FileVersionInfo.GetVersionInfo(Path.Combine(Out, "CalneVia.exe")).ProductVersion;
        var answer = Call("resetstate");
        Assert.Equal("SUCCESS", (string)answer["Status"]);
        Assert.Equal(version, (string)answer["InstallerVersion"]);
    }

    /// <summary>
    /// The expected sizes match factor = min(800/w, 600/h) × zoom, truncated. For 3000×2000 that is
    /// 0.2667, giving 800×533, or 1600×1066 at zoom 2. For 1000×3000 it is 0.2, giving 200×600. For
    /// 300×240 it is 2.5, giving 750×600, so small images are enlarged.
    /// </summary>
    [Theory]
    [InlineData(3000, 2000, 1, 800, 533)]
    [InlineData(3000, 2000, 2, 1600, 1066)]
    [InlineData(1000, 3000, 1, 200, 600)]
    [InlineData(400, 300, 1, 800, 600)]
    [InlineData(300, 240, 1, 750, 600)]
    public void ScaleJpegFitsTheBoxOrZoomsAndWritesAJpeg(int width, int height, int zoom, int newWidth, int newHeight)
    {
        var source = Image("source.jpg", width, height, ImageFormat.Jpeg);
        var dest = Path.Combine(Work, "scaled.jpg");
        var answer = Call(ScaleQuery(source, dest, zoom));
        Assert.Equal("SUCCESS", (string)answer["Status"]);
        using (var scaled = System.Drawing.Image.FromFile(dest))
        {
            Assert.Equal(new Size(newWidth, newHeight), scaled.Size);
            Assert.Equal(ImageFormat.Jpeg, scaled.RawFormat);
        }
        // The answer carries the bytes written to the destination, base64-encoded.
        Assert.Equal(File.ReadAllBytes(dest), Convert.FromBase64String((string)answer["FileBase64"]));
    }

    [Fact]
    public void ScaleJpegOfAMissingSourceAnswersFailure()
    {
        var answer = Call(ScaleQuery(Path.Combine(Work, "missing.jpg"), Path.Combine(Work, "x.jpg"), 1));
        Assert.Equal("FAILURE", (string)answer["Status"]);
        Assert.False(string.IsNullOrEmpty((string)answer["Message"]));
    }

    [Fact]
    public void RotateImageTurnsTheFileAQuarter()
    {
        var file = Image("turn.jpg", 300, 200, ImageFormat.Jpeg);
        // The file is rewritten in place, so 300×200 becomes 200×300.
        Assert.Equal("SUCCESS", (string)Call("rotateimage?filename=" + Uri.EscapeDataString(file))["Status"]);
        using (var turned = System.Drawing.Image.FromFile(file))
            Assert.Equal(new Size(200, 300), turned.Size);
    }

    [Fact]
    public void AnyOtherPathServesThatFileOr404()
    {
        var file = Pdf("served.pdf", 301);
        // The file's absolute path becomes the URL path. Its leading slash is trimmed because
        // Server already ends with one.
        using (var client = new WebClient())
            Assert.Equal(File.ReadAllBytes(file), client.DownloadData(Server + file.TrimStart('/')));
        // An unknown path answers 404, which WebClient surfaces as a WebException carrying the
        // response.
        var missing = Assert.Throws<WebException>(() => Get(Server + "no/such/file"));
        Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
    }

    [Fact]
    public void AClientThatHangsUpEarlyLeavesTheServerAnswering()
    {
        var big = Path.Combine(Work, "big.bin");
        // A 60 MB file makes the response far larger than the 10 bytes read before the client
        // disconnects. The server must still answer afterwards.
        File.WriteAllBytes(big, new byte[60000000]);
        using (var client = new TcpClient("127.0.0.1", 5050))
        {
            var request = Encoding.ASCII.GetBytes("GET " + big + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
            client.GetStream().Write(request, 0, request.Length);
            client.GetStream().Read(new byte[10], 0, 10);
        }
        Assert.True(Within(10, Answers), "the local server no longer answers");
    }

    [Fact]
    public void StopLocalServerStopsTheServerThatStartLocalServerStarted()
    {
        // Stopping prints "1", and the test polls until the server stops answering. Starting it
        // again must print "0" and answer within 20 seconds, leaving it up for later tests.
        Assert.Equal("1", Host("StopLocalServer"));
        Assert.True(Within(10, () => !Answers()), "the local server still answers");
        Assert.Equal("0", Host("StartLocalServer", 0));
        Assert.True(Within(20, Answers), "the local server did not start");
    }

    /// <summary>
    /// The fields are host, database, database type, user, password and query.
    /// </summary>
    static void Query(string dbType, string query) => Fields("127.0.0.1", "testdb", dbType, "sa", "secret", query);

    [Fact]
    public void ExecuteQueryWritesTheRowsAndALinkThatTheRestartedServerServes()
    {
        Query("sql", "DROP TABLE IF EXISTS fruit; CREATE TABLE fruit(name TEXT, qty INTEGER); INSERT INTO fruit VALUES ('apple', 3), ('pear', NULL), ('plum', 7);");
        Assert.Equal("0", Host("ExecuteQuery"));
        // The setup run's result file is deleted so that the assertion sees only the SELECT's
        // output.
        File.Delete(Path.Combine(Info, "QueryResult.txt"));
        Query("sql", "SELECT name, qty FROM fruit ORDER BY name");
        Assert.Equal("0", Host("ExecuteQuery"));
        // The first line is SUCCESS, then a header row, then one line per row, with every value
        // followed by "!@#". The NULL qty is written as an empty value.
        var result = "SUCCESS\nname!@#qty!@#\napple!@#3!@#\npear!@#!@#\nplum!@#7!@#\n";
        Assert.Equal(result, File.ReadAllText(Path.Combine(Info, "QueryResult.txt")));
        var link = File.ReadAllText(Path.Combine(Info, "OutputPDFLink.txt")).Trim();
        Assert.EndsWith("QueryResult.txt&&&&0", link);
        // The URL is the part of the link before the "&&&&" separator. It is polled for up to 20
        // seconds until the served text equals the result file.
        var url = link.Substring(0, link.IndexOf("&&&&"));
        Assert.True(Within(20, () => Try(() => Get(url)) == result), "the restarted server does not serve the link");
    }

    /// <summary>
    /// The first case expects the database's syntax error text. The second only checks for FAILURE
    /// and a second line, since an empty message is always contained.
    /// </summary>
    [Theory]
    [InlineData("sql", "SELEC name FROM fruit", "syntax error")]
    [InlineData("windows", "SELECT 1", "")]
    public void ExecuteQueryWritesFailureAndTheMessage(string dbType, string query, string message)
    {
        Query(dbType, query);
        Assert.Equal("-1", Host("ExecuteQuery"));
        var lines = File.ReadAllLines(Path.Combine(Info, "QueryResult.txt"));
        Assert.Equal("FAILURE", lines[0]);
        Assert.Contains(message, lines[1]);
    }
}
