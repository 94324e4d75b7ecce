using aqua.Dto.Attachments;

namespace aqua.Utils.TextExtraction
{
    /// <summary>
    /// Screenshots embedded in HTML as data: URIs.
    /// </summary>
    public interface IScreenshotHelper
    {
        /// <summary>
        /// True if the img src is a data: URI with an image.
        /// </summary>
        bool IsDataImage(string imgSrc);

        /// <summary>
        /// A data: URI for the Base64 image data with the MIME type of the file extension.
        /// </summary>
        string CreateDataImage(string base64ScreenShotString, string fileExtension);

        /// <summary>
        /// The screenshot an img src holds (data: URI or other source).
        /// </summary>
        ScreenShot LoadScreenShot(string imgSrc);
    }
}
