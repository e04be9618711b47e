/*
 * Resizes an image to fit a box or a zoomed width and saves it as JPEG at quality 50, rotates an
 * image file a quarter turn in place, and appends timestamped lines to a log file next to the
 * executable. ScaleJpeg works out the target size from the source size, draws the source onto a
 * new bitmap and passes it to SaveJpeg, which finds the JPEG encoder through GetEncoderInfo.
 * ScaleJpeg logs each chosen size, the save path and any error through WriteLog, which relies on
 * the static log path built from the assembly location.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;

namespace CalneVia
{
    class ImageManipulation
    {

        /// <summary>
        /// Removing the executable's file name from its full path leaves the folder with its
        /// trailing separator, so relative paths can be appended directly.
        /// </summary>
        public static string workingFolder = Assembly.GetExecutingAssembly().Location.Replace("CalneVia.exe", "");
        /// <summary>
        /// Static initializers run in textual order, so this must stay below workingFolder; the
        /// logs subfolder has to exist for appends to succeed.
        /// </summary>
        static string LogFilePath = workingFolder + @"logs\LocalServerLog.log";
        /// <summary>
        /// minWidth and minHeight act as the bounding box; a zoom above 1 ignores the height limit
        /// and scales from the width alone.
        /// </summary>
        public static void ScaleJpeg(string sourcePath, string destPath, int zoom,  int minWidth, int minHeight )
        {
            try
            {
                WriteLog(new string[]{"zooming  ",sourcePath, destPath});
                using (Image sourceImage = Image.FromFile(sourcePath, true))
                {
                    int maxWidth = minWidth;
                    int maxHeight = minHeight;
                    int newWidth = 0;
                    int newHeight = 0;
                    if (zoom > 1)
                    {
                        //For ZOOM CASES
                        newWidth = maxWidth * zoom;
                        // Height keeps the source aspect ratio with integer truncation, e.g.
                        // minWidth 800 and zoom 2 on a 4000x3000 source give 1600x1200.
                        newHeight = (newWidth * sourceImage.Height) / sourceImage.Width;
                        WriteLog(new string[] { "Compressing , zoom: newWidth : ", newWidth.ToString(), "newHeight : ", newHeight.ToString() });

                    }
                    else
                    {
                        if (maxWidth < sourceImage.Width)
                        {
                            //For wide images
                            newWidth = maxWidth;
                            newHeight = ((sourceImage.Height * newWidth) / sourceImage.Width);
                            WriteLog(new string[]{"Compressing first if : newWidth : ",newWidth.ToString(),"newHeight : ",newHeight.ToString()});
                            // Fitting the width first can leave a tall image over the box: a
                            // 1000x2000 source in an 800x600 box gives 800x1600, which this step
                            // refits to 300x600.
                            if (newHeight > maxHeight)
                            {
                                //If the image is still too large
                                newHeight = maxHeight;
                                newWidth = (sourceImage.Width * newHeight) / sourceImage.Height;
                                WriteLog(new string[]{"Compressing first if, if : newWidth : ",newWidth.ToString(),"newHeight : ",newHeight.ToString()});
                            }
                        }
                        else if (maxHeight < sourceImage.Height)
                        {
                            //For tall images
                            newHeight = maxHeight;
                            // Reached only when the width already fits; a 500x1000 source in an
                            // 800x600 box becomes 300x600.
                            newWidth = (sourceImage.Width * newHeight) / sourceImage.Height;
                            WriteLog(new string[]{"Compressing second if : newWidth : ",newWidth.ToString(),"newHeight : ",newHeight.ToString()});
                            if (newWidth > maxWidth)
                            {
                                //If image is still too wide
                                newWidth = maxWidth;
                                newHeight = (sourceImage.Height * newWidth) / sourceImage.Width;
                                WriteLog(new string[]{"Compressing second if,if : newWidth : ",newWidth.ToString(),"newHeight : ",newHeight.ToString()});
                            }
                        }
                        else
                        {
                            // The image already fits inside the box, so it is scaled up until its
                            // longer side reaches the box, or its other side does first; a square image
                            // keeps its own size.
                            if ((sourceImage.Width) > (sourceImage.Height))
                            {
                                // Example: a 400x200 source in an 800x600 box takes min(800, 1200)
                                // = 800 as its width and 400 as its height.
                                newWidth = Math.Min(minWidth, sourceImage.Width * minHeight / sourceImage.Height); newHeight = sourceImage.Height*newWidth/sourceImage.Width;
                            }
                            else if (sourceImage.Height > sourceImage.Width)
                            {
                                newHeight = Math.Min(minHeight, sourceImage.Height * minWidth / sourceImage.Width); newWidth = sourceImage.Width * newHeight / sourceImage.Height;
                            }
                            else
                            {
                                newWidth = sourceImage.Width; newHeight = sourceImage.Height; 
                            }
                            WriteLog(new string[] { "Compressing else : newWidth : ", newWidth.ToString(), "newHeight : ", newHeight.ToString() });
                        }
                    }
                    // The using block below disposes this bitmap once SaveJpeg has written it.
                    Bitmap newImage = new Bitmap(newWidth, newHeight);
                    using (Graphics gr = Graphics.FromImage(newImage))
                    {
                        // These settings favour output quality over speed when shrinking or
                        // enlarging.
                        gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        gr.SmoothingMode = SmoothingMode.HighQuality;
                        gr.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        gr.CompositingQuality = CompositingQuality.HighQuality;
                        gr.DrawImage(sourceImage, 0, 0, newWidth, newHeight);
                    }
                    using (newImage)
                    {

                        SaveJpeg(destPath, newImage);
                    }
                }
            }
            catch (Exception exc)
            {
                WriteLog(new string[] { "ScaleJpeg :error : ", exc.Message, exc.StackTrace });
                // The bare throw rethrows after logging and keeps the original stack trace for the
                // caller.
                throw;
            }
        }

        /// <summary>
        /// Linear search over the installed encoders by exact MIME string; returns null when none
        /// matches.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < encoders.Length; i++)
            {
                if (encoders[i].MimeType == mimeType)
                    return encoders[i];
            }
            return null;
        }

        private static void SaveJpeg(string path, Image img)
        {

            // A single parameter sets the JPEG quality to 50, trading file size against detail.
            EncoderParameter qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (byte)50);
            ImageCodecInfo jpegCodec = GetEncoderInfo("image/jpeg");
            EncoderParameters encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;
            WriteLog(new string[] { "SaveJpeg : path : ", path });
            img.Save(path, jpegCodec, encoderParams);
        }
        public static void RotateImage(string filename)
        {

            // The file is read into memory, so that it is not locked while it is saved over, then
            // rotated a quarter turn clockwise and saved back under the same name, replacing the original.
            using (Image imgTmp = Image.FromStream(new MemoryStream(File.ReadAllBytes(filename)), true))
            {
                imgTmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                imgTmp.Save(filename);
            }

        }

        public static void WriteLog(string[] msg)
        {
            // Each call writes one line: the timestamp followed by every message part, each
            // prefixed with two spaces.
            string initMsg = DateTime.Now.ToString("MM-dd-yyyy h:mm:ss:ff") + " ";
            // AppendText creates the file when it is absent, and the using block closes it after
            // each line, so nothing stays open between calls.
            using (StreamWriter w = File.AppendText(LogFilePath))
            {
                foreach(var ms in msg){
                    initMsg = initMsg + "  " + ms;
                  }
                w.WriteLine(initMsg);

            }
        }

    }
}
