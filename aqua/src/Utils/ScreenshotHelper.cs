using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using aqua.Dto.Attachments;
using aqua.Utils.TextExtraction;
using Image = System.Drawing.Image;

namespace aqua.Utils
{
    /// <summary>
    /// Helper class for dealing with images which can exist in a can be embedded into a HTML page as a data-src image
    /// Relies on the virtual method <see cref="LoadScreenshotFromFile"/>.
    /// As this method can relate to specific environments, it has been put as an exercise for the implementation
    /// </summary>
    public class ScreenshotHelper : IScreenshotHelper
    {
        /// <summary>
        /// The lazy type group runs to the first comma, so "data:image/png;base64,AAAA" gives type
        /// "png;base64" and data "AAAA". The pattern is not anchored and may match anywhere in the
        /// string.
        /// </summary>
        private static readonly Regex RegexDataImage = new Regex(@"data:image/(?<type>.+?),(?<data>.+)");

        /// <inheritdoc />
        public bool IsDataImage(string imgSrc)
        {
            // A null imgSrc makes Regex.Match throw ArgumentNullException.
            return RegexDataImage.Match(imgSrc).Success;
        }

        /// <inheritdoc />
        public string CreateDataImage(string base64ScreenShotString, string fileExtension)
        {
            // For ".png" this yields "data:image/png;base64,..."; image MIME types produce a
            // string RegexDataImage matches again.
            return "data:" + GetMimeTypeFromExtension(fileExtension) + ";base64," + base64ScreenShotString;
        }

        /// <summary>
        /// Load image data from an image src inner html and converts it into a screenshot file object details and all 
        /// </summary>
        /// <param name="imgSrc"></param>
        /// <returns></returns>
        public ScreenShot LoadScreenShot(string imgSrc)
        {
            byte[] imageData;
            var regex = RegexDataImage.Match(imgSrc);
            if (regex.Success)
            {
                // If surrounded by data, it should be a base64 string representing the image. Convert it into a file
                imageData = Convert.FromBase64String(regex.Groups["data"].Value);
            }
            else
            {
                // Load image from path
                imageData = LoadScreenshotFromFile(imgSrc);
            }
            
            return CreateScreenShot(imageData);
        }

        /// <inheritdoc />
        public ScreenShot CreateScreenShot(byte[] imageData)
        {
            // The checksum is also the file name, so identical image bytes always get the same
            // name.
            var md5Checksum = HashUtil.GetCorrectMD5Hash(imageData);
            var screenshot = new ScreenShot()
            {
                Image = imageData,
                CheckSum = md5Checksum,
                FileExtension = GetImageFileExtensionFromBytes(imageData),
                FileName = md5Checksum,
                IsCompressed = false
            };
            return screenshot;
        }

        /// <remarks>
        /// From https://stackoverflow.com/questions/5607235/how-to-check-the-image-file-type-with-system-drawing
        /// </remarks>
        /// <param name="imageData"></param>
        /// <returns>The image file extension</returns>
        public static string GetImageFileExtensionFromBytes(byte[] imageData)
        {
            using (var ms = new MemoryStream(imageData))
            using (var img = Image.FromStream(ms))
            {
                // Only RawFormat is read, so disposing the image and stream right after is enough.
                return GetImageFileExtensionFromFormat(img.RawFormat);
            }
        }

        public static string GetImageFileExtensionFromFormat(ImageFormat imageFormat)
        {
            // For ImageFormat.Png this gives ".png".
            return '.' + new ImageFormatConverter().ConvertToString(imageFormat).ToLower();
        }

        protected static string GetMimeTypeFromExtension(string fileExtension)
        {
            // A null extension falls back to ".png", which gives "image/png".
            return System.Web.MimeMapping.GetMimeMapping(fileExtension ?? ".png");
        }
        
        /// <summary>
        /// Each child of this class could load this in a different way depending on the location of the image source type
        /// </summary>
        /// <param name="imgSrc"></param>
        /// <returns></returns>
        protected virtual byte[] LoadScreenshotFromFile(string imgSrc)
        {
            throw new NotImplementedException();
        }
    }
}
