using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Obnevio.BatchProcessor
{
    /// <summary>
    /// This class introduces methods to be used with validating and preparing image data for a Obnevio repository field.
    /// </summary>
    public static class SignatureUtilities
    {
        /// <summary>
        /// File dialog filter for QuickFields Administrator
        /// </summary>
        public static string OPENFILE_DIALOG_FILTER = "Image Files|*.bmp; *.jpg; *.gif; *.png; *.tif|All files (*.*)|*.*";

        /// <summary>
        /// 128KB max size.
        /// </summary>
        private const int MaxImageSize = 131072;

        /// <summary>
        /// Max width of 192 pixels.
        /// </summary>
        private const int MaxImageWidth = 192;

        /// <summary>
        /// Max height of 96 pixels.
        /// </summary>
        private const int MaxImageHeight = 96;

        /// <summary>
        /// Returns the MIME type based on the file extension
        /// </summary>
        /// <param name="fileName">The name of the image file</param>
        /// <returns>The MIME type of the image file</returns>
        public static string GetMimeType(string fileName)
        {
            // Returns an empty string when the registry has no key or no Content Type value for
            // the extension. The "image/" fallback below applies only when an exception is thrown.
            string mimeType = string.Empty;

            try
            {
                // A null fileName makes GetExtension return null, so ToLower throws and the catch
                // block answers "application/unknown".
                string ext = Path.GetExtension(fileName).ToLower();

                //Retrieve Content Type Value from registry:
                using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(ext))
                    if (regKey != null && regKey.GetValue("Content Type") != null)
                        mimeType = regKey.GetValue("Content Type").ToString();
            }
            catch (Exception)
            {
                // GetExtension keeps the leading dot, which Substring(1) drops, so "logo.png"
                // gives "image/png".
                string extension = Path.GetExtension(fileName);
                if (!string.IsNullOrEmpty(extension))
                    mimeType = string.Format("image/{0}", extension.Substring(1));
                else
                    mimeType = "application/unknown";
            }

            return mimeType;
        }

        /// <summary>
        /// Given a path/filename, returns whether the image needs to be resized.
        /// An image needs to be resized if it exceeds 128KB in file size, or it's dimensions
        /// exceed 192 by 96.
        /// </summary>
        /// <param name="fileName">The name of the image file</param>
        /// <param name="suppressErrorMessage">If true, no exception will be thrown, but result will be null</param>
        /// <returns>Returns true if the image exceeds the maximum dimensions or file size, 
        /// null if we suppress error and otherwise an exception is thrown, and false otherwise.</returns>
        public static bool? NeedsResize(string fileName, bool suppressErrorMessage)
        {
            try
            {
                // A missing or empty path gives null even when suppressErrorMessage is false.
                if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                    return null;

                //The image must be resized if it exceeds the maximum dimensions.
                using (Image image = new Bitmap(fileName))
                {
                    // Dimensions are checked first; the file size is read only when they fit.
                    if (image.Height > MaxImageHeight || image.Width > MaxImageWidth)
                        return true;
                }

                //If it is within the dimension band, 
                //it may still need to be resized if it exceeds the filesize.

                //Check it's filesize
                var fi = new FileInfo(fileName);

                return fi.Length > MaxImageSize;
            }
            catch
            {
                // The bare throw rethrows the original exception with its stack trace intact.
                if (suppressErrorMessage)
                    return null;
                else
                    throw;
            }
        }

        /// <summary>
        /// Given an FL image, either constructs a memory stream from that image, or returns the
        /// resized image's filestream.
        /// </summary>
        /// <param name="fileName">The name of the image file</param>
        /// <returns>Memory stream of image</returns>
        public static MemoryStream GetResizedImage(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File path cannot be empty.");
            }
            if (!File.Exists(fileName))
            {
                throw new ArgumentException("File path does not point to a valid file.");
            }

            using (Image image = new Bitmap(fileName))
            {

                // An image already within all three limits comes back byte for byte in its
                // original format. Only resized images are re-encoded as PNG.
                if (image.Height <= MaxImageHeight && image.Width <= MaxImageWidth
                    && new FileInfo(fileName).Length <= MaxImageSize)
                {
                    //If the file meets our size constrains, we're done.
                    return new MemoryStream(File.ReadAllBytes(fileName));
                }

                //If we're here, we know we need to resize either by size or dimensions. 
                var resizedWidthHeight = GetResizedWidthHeight(image.Width, image.Height);

                // The using blocks dispose the source, target and Graphics once the PNG is in the
                // stream. The returned MemoryStream belongs to the caller.
                using (Image newImage = new Bitmap(resizedWidthHeight.Key, resizedWidthHeight.Value))
                {
                    // Resize the image
                    using (Graphics g = Graphics.FromImage(newImage))
                    {
                        //These settings will retain image quality during the resize
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = SmoothingMode.HighQuality;
                        g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        g.CompositingQuality = CompositingQuality.HighQuality;

                        //Resize:
                        g.DrawImage(image, 0, 0, resizedWidthHeight.Key, resizedWidthHeight.Value);

                        //Return a memory stream of the image
                        var stream = new MemoryStream();
                        newImage.Save(stream, ImageFormat.Png);
                        // Rewinds so the caller reads from the first byte rather than from the end
                        // that Save left.
                        stream.Seek(0, SeekOrigin.Begin);
                        return stream;
                    }

                }
            }
        }

        /// <summary>
        /// For a given width and height, returns the new width and height that comply with the size constraints.
        /// The original aspect ratio is not retained.
        /// </summary>
        /// <param name="width">Current width</param>
        /// <param name="height">Current height</param>
        /// <returns>A pair with the new width in the key, and the new height in the value.</returns>
        public static KeyValuePair<int, int> GetResizedWidthHeight(int width, int height)
        {
            //If both are within ranges, we're done
            if (height < MaxImageHeight && width < MaxImageWidth)
            {
                // Both sides must be strictly below the limit. A file over 128KB with dimensions
                // like 150x80 keeps its size and is only re-encoded.
                return new KeyValuePair<int, int>(width, height);
            }

            // The result never enlarges and always fits 192x96. At ratio 2 or more the height
            // becomes 192/ratio, at most 96; below 2 the width becomes 96*ratio, under 192.
            float ratio = (width + 0.0f) / height;
            float ThresholdRatio = 2; //Aspect ratios greater than 2 require special resize.
            // Below the threshold, 300x200 (ratio 1.5) becomes 144x96.
            if (ratio >= ThresholdRatio)
            {
                // At or above the threshold, 400x100 (ratio 4) becomes 192x48. The int cast
                // truncates.
                int newHeight = (int)((MaxImageWidth / (float)width) * height);
                return new KeyValuePair<int, int>(MaxImageWidth, newHeight);
            }
            //All non special images can be resized by using a hardcoded constraint of 96
            return new KeyValuePair<int, int>((int)((MaxImageHeight / (float)height) * width), MaxImageHeight);
        }
    }
}
