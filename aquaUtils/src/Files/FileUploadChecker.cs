/*
 * Decides whether an uploaded file may be accepted, using two separate checks whose rules come
 * from the server descriptor, read on every call. IsFileNameValid checks the name, then the
 * executable-extension rule, then the configured extension list, and reports the first failed rule
 * through errorType. IsFileContentValid asks the analyzer whether the leading bytes look
 * executable, and RequiredContentLength passes on how many bytes the analyzer wants. Both
 * executable checks apply only while AllowedExecutableUpload is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Files;
using aqua.Services;

namespace aqua.Utils.Files
{
    public class FileUploadChecker : IFileUploadChecker   
    {
        private readonly IAquaServerDescriptorAccessor _serverDescriptorAccessor;
        private readonly IFileNameHelper _fileNameHelper;
        private readonly IFileContentAnalyzer _fileAnalyzer;

        /// <summary>
        /// Accepted even when the configured list leaves them out; written in upper case with a dot
        /// to match the normalized extension.
        /// </summary>
        private static readonly ISet<string> _alwaysAllowedExtensions = new[]
        {
            ".AQUAREP", ".ACXZ",
        }.ToHashSet();

        public FileUploadChecker(IAquaServerDescriptorAccessor serverDescriptorAccessor, IFileNameHelper fileNameHelper, IFileContentAnalyzer fileAnalyzer)
        {
            _serverDescriptorAccessor = serverDescriptorAccessor;
            _fileNameHelper = fileNameHelper;
            _fileAnalyzer = fileAnalyzer;
        }

        public int RequiredContentLength => _fileAnalyzer.RequiredLength;

        public bool IsFileContentValid(byte[] fileHeader, out FileUploadErrorType errorType)
        {
            errorType = FileUploadErrorType.None;
            // When executables are allowed, the header is not inspected and the result is always
            // true.
            if (!_serverDescriptorAccessor.ServerDescriptor.AllowedExecutableUpload)
            {
                if (_fileAnalyzer.IsFileExecutable(fileHeader))
                {
                    errorType = FileUploadErrorType.TypeNotAllowed;
                    return false;
                }
            }
            return true;
        }

        public bool IsFileNameValid(string fileName, out FileUploadErrorType errorType)
        {
            errorType = FileUploadErrorType.None;

            if (!_fileNameHelper.IsValidFileName(fileName))
            {
                errorType = FileUploadErrorType.FileNameRejected;
                return false;
            }

            if (!_serverDescriptorAccessor.ServerDescriptor.AllowedExecutableUpload)
            {
                if (_fileNameHelper.HasExecutableExtension(fileName))
                {
                    errorType = FileUploadErrorType.TypeNotAllowed;
                    return false;
                }
            }

            // Runs last, so an executable name reports TypeNotAllowed even if its extension is
            // also missing from the list.
            if (!HasAllowedFileExtension(fileName))
            {
                errorType = FileUploadErrorType.FileExtensionNotAllowed;
                return false;
            }

            return true;
        }

        private bool HasAllowedFileExtension(string fileName)
        {
            var serverDescriptor = _serverDescriptorAccessor.ServerDescriptor;

            // An empty or whitespace-only setting means no extension restriction.
            if (string.IsNullOrWhiteSpace(serverDescriptor.AllowedAttachmentFileExtensions))
            {
                return true;
            }

            // ".pdf,.png" becomes {".PDF", ".PNG"}. Entries are upper-cased because the set
            // compares case-sensitively, but they are not trimmed.
            var allowedExtensions = serverDescriptor.AllowedAttachmentFileExtensions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.ToUpperInvariant()).ToHashSet();
            // A setting made only of commas, such as ",,", leaves no entries and also means no
            // restriction.
            if (allowedExtensions.Count == 0)
            {
                return true;
            }

            string fileExtension = _fileNameHelper.GetNormalizedExtension(fileName);
            return (allowedExtensions.Contains(fileExtension) || _alwaysAllowedExtensions.Contains(fileExtension));
        }
    }
}
