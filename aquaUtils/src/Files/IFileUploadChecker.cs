/*
 * Checks upload file names and header bytes, reporting the error type through an out parameter.
 */
using aqua.Files;

namespace aqua.Utils.Files
{
    public interface IFileUploadChecker
    {
        int RequiredContentLength { get; }
        bool IsFileContentValid(byte[] fileHeader, out FileUploadErrorType errorType);
        bool IsFileNameValid(string fileName, out FileUploadErrorType errorType);
    }
}
