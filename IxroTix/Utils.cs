/*
 * Provides shared helpers: the executable's folder, a daily append-only debug log in a logs folder
 * beside it, and the host address in underscore form, which ProcessUpdate uses to tag uploaded log
 * names.
 */
using System;
using System.Net;
using System.IO;
using System.Reflection;

namespace IxroTix
{
    public class Utils
    {
        public static string GetWorkingFolder()
        {
            // Strips the executable's file name from its full path, leaving the folder with its
            // trailing backslash, so callers can append names such as "..\\logs" directly.
            return Assembly.GetExecutingAssembly().Location.Replace("IxroTix.exe", "");
        }

        public static void WriteToDebugLog(string message)
        {
            // Any failure is swallowed, so logging never throws into a caller's own catch block.
            try
            {
                // The date stamp gives one log file per day, and MM_dd_yyyy keeps slashes out of
                // the file name.
                String datetime = DateTime.Now.ToString("MM_dd_yyyy");

                String logFilename = string.Format(@"{0}\..\logs\IxroTix_{1}.log", GetWorkingFolder(), datetime);
                if (!System.IO.Directory.Exists(GetWorkingFolder() + "..\\logs"))
                {
                    System.IO.Directory.CreateDirectory(GetWorkingFolder() + "..\\logs");
                }
                // This text is always added, making the file longer over time
                // if it is not deleted.
                using (StreamWriter outputFile = new StreamWriter(logFilename, true))
                {
                    String outputstr = (DateTime.Now).ToString() + " : " + message;
                    outputFile.WriteLine(outputstr);
                }

            }
            catch (Exception)
            {
                //  DO nothing here
            }
        }

        public static string GetIPAddress()
        {
            string ipaddr = "XX_XX_XX_XX";

            try {
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ipaddr = ip.ToString().Replace(".", "_");
                }
            }
                // If the placeholder is unchanged, no IPv4 address was found, so the first address
                // of any family is used.
                if (ipaddr == "XX_XX_XX_XX" && host.AddressList.Length > 0)
                {
                    ipaddr = host.AddressList[0].ToString().Replace(".", "_");
                }

            } catch (Exception e)
            {
                Utils.WriteToDebugLog("Error occurred: " + e.Message);
            }
            return ipaddr;
        }

    }
}
