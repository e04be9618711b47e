/*
 * Integration tests that launch IxroTix under mono-service with the S3 endpoint set through an
 * environment variable. They then poll the dated log and a local bucket directory to check two
 * things: the service stages the installer and uploads every log byte for byte, and it keeps
 * running when uploads fail. Each test records the log length first, so its assertions read only
 * text appended during that run.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using static Support;

/// <summary>IxroTix as mono-service runs it, against the local server and the S3 stand-in.</summary>
public class UpdateServiceTests
{
    static readonly string Bucket = Path.Combine(Out, "s3", "pdislogs");
    static readonly string Log = Path.Combine(Logs, $"IxroTix_{System.DateTime.Now:MM_dd_yyyy}.log");

    /// <summary>
    /// An empty string when the log is missing makes the recorded starting offset 0.
    /// </summary>
    static string LogText() => File.Exists(Log) ? File.ReadAllText(Log) : "";

    /// <summary>Starts the service with the S3 endpoint given; its lock file holds the pid.</summary>
    static Process StartService(string s3Endpoint)
    {
        var lockFile = Path.Combine(Work, "ixrotix.lock");
        var start = new ProcessStartInfo("mono-service", $"-l:{lockFile} -d:{Bin} IxroTix.exe") { WorkingDirectory = Bin, UseShellExecute = false };
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        start.EnvironmentVariables["AWS_ENDPOINT_URL_S3"] = s3Endpoint;
        // Waits for the launcher itself to exit, then polls until the lock file holds a non-blank
        // pid, which is parsed to find the service process.
        Process.Start(start).WaitForExit();
        Assert.True(Within(10, () => File.Exists(lockFile) && File.ReadAllText(lockFile).Trim() != ""));
        return Process.GetProcessById(int.Parse(File.ReadAllText(lockFile).Trim()));
    }

    /// <summary>
    /// Null when the bucket directory is missing or no object named after the file plus
    /// "._S3rver_object" exists at any depth.
    /// </summary>
    static string Uploaded(string file) =>
        Directory.Exists(Bucket) ? Directory.GetFiles(Bucket, Path.GetFileName(file) + "._S3rver_object", SearchOption.AllDirectories).FirstOrDefault() : null;

    public UpdateServiceTests()
    {
        NewSession();
        EnsureServer();
        // Removes earlier uploads so a stale object cannot satisfy Uploaded.
        if (Directory.Exists(Bucket))
            foreach (var dir in Directory.GetDirectories(Bucket)) Directory.Delete(dir, true);
    }

    [Fact]
    public void ServiceDownloadsTheInstallerChecksTheVersionAndUploadsEveryLog()
    {
        var before = LogText().Length;
        var service = StartService("http://127.0.0.1:4568");
        try
        {
            var logs = Directory.GetFiles(Logs);
            // The log list is taken once, before polling, and every file in it must reach the
            // bucket.
            Assert.True(Within(90, () => logs.All(f => Uploaded(f) != null)), "not every log reached the bucket");
            Assert.Equal(File.ReadAllBytes(Path.Combine(Out, "CalneVia.exe")), File.ReadAllBytes(Path.Combine(Bin, "staging", "updateInstaller.exe")));
            Assert.Contains("The method or operation is not implemented.  at System.ServiceProcess", LogText().Substring(before));
            foreach (var file in logs)
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Uploaded(file)));
        }
        finally { service.Kill(); }
    }

    [Fact]
    public void ServiceLogsAFailedUploadAndGoesOnRunning()
    {
        var before = LogText().Length;
        // The assertions below expect uploads to this endpoint to fail.
        var service = StartService("http://127.0.0.1:4599");
        try
        {
            Assert.True(Within(120, () => LogText().Substring(before).Contains("UploadLogsToS3")), "no upload error was logged");
            Assert.False(service.HasExited);
            Assert.Null(Uploaded(Path.Combine(Logs, "TwainLibCPP.log")));
        }
        finally { service.Kill(); }
    }
}
