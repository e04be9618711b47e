/*
 * Runs a loopback HTTP server that handles requests one at a time. Main blocks in GetContext and
 * passes each context to Handle, which picks a route by the unescaped, lower-cased path. The image
 * routes call ImageManipulation and send the resulting file back as Base64 inside a JSON
 * ResponseJSON. Any other path is read from disk. Every answer goes through Answer, which writes
 * and closes the response, or aborts it if the client has gone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace CalneVia
{
    /// <summary>
    /// The local server: answers on http://127.0.0.1:5050/ until the process ends.
    /// </summary>
    class Program
    {
        static void Main()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:5050/");
            listener.Start();
            ImageManipulation.WriteLog(new string[] { "LocalServer started" });
            while (true)
            {
                // Requests run on this one thread, so a slow image operation delays every request
                // behind it.
                Handle(listener.GetContext());
            }
        }

        // Each route answers a ResponseJSON; any other path is the local file that it names.
        static void Handle(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            // AbsolutePath keeps percent escapes, so it is unescaped before it is matched and used
            // as a file path; for example, /C:/a%20b.pdf becomes /C:/a b.pdf.
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            ImageManipulation.WriteLog(new string[] { "Request : ", context.Request.Url.ToString() });
            ResponseJSON response = new ResponseJSON { Status = "SUCCESS" };
            byte[] body;
            try
            {
                switch (path.ToLower())
                {
                    case "/resetstate":
                        response.InstallerVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
                        break;
                    case "/scalejpeg":
                        // A missing or non-numeric zoom, minWidth or minHeight makes int.Parse
                        // throw, and the catch below turns that into a FAILURE answer.
                        ImageManipulation.ScaleJpeg(query["sourcePath"], query["destPath"], int.Parse(query["zoom"]), int.Parse(query["minWidth"]), int.Parse(query["minHeight"]));
                        response.FileBase64 = Convert.ToBase64String(File.ReadAllBytes(query["destPath"]));
                        break;
                    case "/rotateimage":
                        ImageManipulation.RotateImage(query["filename"]);
                        response.FileBase64 = Convert.ToBase64String(File.ReadAllBytes(query["filename"]));
                        break;
                    default:
                        if (File.Exists(path))
                            Answer(context, 200, "application/octet-stream", File.ReadAllBytes(path));
                        else
                            Answer(context, 404, "text/plain", new byte[0]);
                        // The file branch has already answered, so it returns here and skips the
                        // JSON answer.
                        return;
                }
            }
            catch (Exception ex)
            {
                response.Status = "FAILURE";
                response.Message = ex.Message;
            }
            // Failures are also sent with status 200, so callers must check Status to tell them
            // apart from successes.
            Answer(context, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response)));
        }

        static void Answer(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            // The length is set before the first Write, because HttpListener does not accept it
            // once the body has started.
            context.Response.ContentLength64 = body.Length;
            try
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception ex) when (ex is IOException || ex is HttpListenerException)
            {
                // The client went away before the answer was written.
                ImageManipulation.WriteLog(new string[] { "Answer : error : ", ex.Message });
                // Abort drops the connection without writing anything more, so nothing else here
                // can throw.
                context.Response.Abort();
            }
        }
    }
}
