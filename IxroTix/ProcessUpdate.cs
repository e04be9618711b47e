using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.ServiceProcess;
using System.Threading.Tasks;


namespace IxroTix
{
    /// <summary>
    /// Downloads the update installer, asks the running CalneVia service for its installed version,
    /// runs the installer when the versions differ, then uploads the log folder to S3.
    /// </summary>
    public class ProcessUpdate
    {
        // This is the path to the URL given by the CalneVia to check the update status
        private const string RESET_STATE_URL = "http://127.0.0.1:5050/resetstate";
        // Name of the Windows service that gets updated
        private const string RUNNING_SERVICE_NAME = "CalneVia";
        // File name of the downloaded update installer
        private const string UPDATED_INSTALLER_NAME = "updateInstaller.exe";

        public static async Task BeginProcessAsync()
        {
            // The outer try catches failures from the log upload, so nothing escapes this method.
            try { 
            // The inner catch lets a failed download or update still reach the log upload below.
            try {
            DownloadSetup();


            // This is false on any error in the check, so a failed check skips the update rather
            // than stopping the service.
            if (await isUpdatedVersionAsync())
            {
                // we really want to do our update
                using ServiceController runningService = new ServiceController(RUNNING_SERVICE_NAME);
                runningService.Stop();
                // The installer replaces the service's files, so it waits until the service has stopped
                runningService.WaitForStatus(ServiceControllerStatus.Stopped);
                // Launch the update installer
                LaunchUpdateInstaller();
                // LaunchUpdateInstaller logs its own errors instead of throwing, so the service is
                // restarted even if the installer could not start.
                runningService.Start();

            }
            } catch (Exception e)
            {
                Utils.WriteToDebugLog(e.Message + e.StackTrace);
            }
            // This runs whether the update happened, was skipped or failed.
            await UploadLogsToS3();
            } catch (Exception e)
            {
                Utils.WriteToDebugLog(e.Message + e.StackTrace);
            }

        }

        // Download setup from AWS S3
        private static void DownloadSetup()
        {
            // Path to stage the new files
            if (!System.IO.Directory.Exists(Utils.GetWorkingFolder() + "\\staging"))
            {
                System.IO.Directory.CreateDirectory(Utils.GetWorkingFolder() + "\\staging");
            }

            // Get all the files in the folder and delete them
            var allFiles = System.IO.Directory.GetFiles(Utils.GetWorkingFolder() + "\\staging");
            // Old files are removed first, so the version check never reads an installer left from
            // an earlier run.
            foreach (var file in allFiles)
            {
                System.IO.File.Delete(file);
            }

            // dowload the new files necessary to update the version
            String downloadpath = System.Configuration.ConfigurationManager.AppSettings["installerPath"];
            using WebClient newVersionWebClient = new WebClient();
            // Download the updated installer
            newVersionWebClient.DownloadFile(downloadpath, string.Format(Utils.GetWorkingFolder() + "\\staging\\{0}", UPDATED_INSTALLER_NAME));
        }

        // Check if update is available
        private static async Task<bool> isUpdatedVersionAsync()
        {
            // Stays false when anything below throws.
            bool retVal = false;
            try
            {
                var myFileVersionInfo = FileVersionInfo.GetVersionInfo(string.Format(Utils.GetWorkingFolder() + "\\staging\\{0}", UPDATED_INSTALLER_NAME));
                string installerVersion = myFileVersionInfo.ProductVersion;

                // Check the version on the current CalneVia running
                using ServiceController runningService = new ServiceController(RUNNING_SERVICE_NAME);
                // The service has to be running to answer the request below.
                if (runningService.Status != ServiceControllerStatus.Running)
                {
                    runningService.Start();
                    runningService.WaitForStatus(ServiceControllerStatus.Running);
                }

                using var client = new HttpClient();
                // The status code is not checked; a body that is not JSON makes the parse throw,
                // and the method returns false.
                var response = await client.GetAsync(RESET_STATE_URL);

                // If InstallerVersion is missing or null, or the installer has no ProductVersion,
                // Trim throws and the method returns false.
                var resetState = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                var installedVersion = resetState.InstallerVersion;

                // Any difference counts, including an older installer. This is a plain string
                // comparison after trimming, so "1.2" and "1.2.0" differ.
                if (installerVersion.Trim() != ((string)installedVersion).Trim())
                {
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }

            }
            catch (Exception e)
            {
                // if we can't find file checking against, then just return false
                Utils.WriteToDebugLog(e.Message + e.StackTrace);
            }

            return retVal;
        }

        private static void LaunchUpdateInstaller()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;
            startInfo.FileName = string.Format(Utils.GetWorkingFolder() + "\\staging\\{0}", UPDATED_INSTALLER_NAME);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // The log path is relative, so it resolves against the installer's working directory,
            // which is not set here.
            startInfo.Arguments = "/VERYSILENT /SUPPRESSMSGBOXES /LOG=..\\logs\\updateInstaller.log";
            try
            {
                // Start the process with the info we specified.
                // Call WaitForExit and then the using statement will close.
                using (Process exeProcess = Process.Start(startInfo))
                {
                    // There is no timeout. The service stays stopped until the installer exits.
                    exeProcess.WaitForExit();
                }
            }
            catch (Exception e)
            {
                // Log error.
                Utils.WriteToDebugLog(e.Message + e.StackTrace);
            }

        }

        private static async Task UploadLogsToS3()
        {
            try { 
            RegionEndpoint bucketRegion = RegionEndpoint.GetBySystemName(System.Configuration.ConfigurationManager.AppSettings["AWSRegion"]);
            using var client = new AmazonS3Client(System.Configuration.ConfigurationManager.AppSettings["AWSAccessKey"], System.Configuration.ConfigurationManager.AppSettings["AWSSecretAccessKey"], bucketRegion);
            String bucketName = "pdislogs";
            // Key of the log file in the AWS S3 bucket
            String uploadFilename = "the-name-of-your-file";
            String ipaddr = Utils.GetIPAddress();
            // This is the local date, taken once, so every file in a run gets the same date.
            String currDate = DateTime.Now.ToString("MM_dd_yyyy");

            
            // GetWorkingFolder ends in a backslash, so this is the logs folder next to the
            // executable's folder, where WriteToDebugLog writes.
            String[] files = System.IO.Directory.GetFiles(Utils.GetWorkingFolder() + @"..\logs");

            // Upload each log file.
            foreach (var file in files)
            {
                // Only S3 errors are skipped per file. Any other exception ends the loop and goes
                // to the outer catch.
                try {
                    var pathParts = file.Split(new string[] { "\\" }, StringSplitOptions.None);
                    // create a unique file name of the log so we can tell which IP uploaded it.
                    uploadFilename = string.Format(@"{0}_{1}_{2}", ipaddr, currDate, pathParts[pathParts.Length-1]);
                    var request = new PutObjectRequest
                    {
                        BucketName = bucketName,
                        Key = uploadFilename,
                        FilePath = file,
                        ContentType = "text/plain"
                    };

                    await client.PutObjectAsync(request);
                } catch (AmazonS3Exception e)
                {
                    // Log the error but don't let it affect the housekeeping process
                    Utils.WriteToDebugLog("Error occurred: " + e.Message);
                }
            }
            } catch ( Exception e)
            {
                Utils.WriteToDebugLog(e.Message + e.StackTrace);
            }


        }
    }
}
