/*
 * Builds the header value strings used when an attachment is served: a private cache policy, a
 * content type picked from the file extension, and a content disposition that depends on that
 * type. GetContentDispositionHeader calls IsMediaFile, which reuses GetContentType, so one
 * extension-to-type lookup decides both the type a file is sent with and whether it opens inline.
 * The HostedFileInfo overloads only pass on its FileName.
 */
using System;
using System.IO;
using System.Net.Http.Headers;
using aqua.Dto.Attachments;

namespace aqua.Utils.Attachments
{
    public class AttachmentHeaderHelper : IAttachmentHeaderHelper
    {
        public static readonly TimeSpan MaxAge = TimeSpan.FromHours(12);

        public string GetCacheControlHeader()
        {
            // With Public false nothing about public is written, so the value is just the max-age
            // directive in seconds: 12 hours gives "max-age=43200".
            return new CacheControlHeaderValue()
            {
                Public = false, MaxAge = MaxAge
            }.ToString();
        }

        public string GetContentDispositionHeader(HostedFileInfo hostedFileInfo, bool download)
        {
            return GetContentDispositionHeader(hostedFileInfo.FileName, download);
        }

        public string GetContentDispositionHeader(string filename, bool download)
        {
            ContentDispositionHeaderValue headerValue;
            // A forced download or any type outside audio, image and video becomes an attachment.
            // For example, "report.pdf" with download false maps to application/pdf, which is not
            // media, so it still gets "attachment".
            if (download || !IsMediaFile(filename))
            {
                headerValue = new ContentDispositionHeaderValue("attachment");
                headerValue.FileName = filename;
                // FileNameStar adds the encoded filename* parameter beside the plain one, so names
                // with non-ASCII characters keep their form.
                headerValue.FileNameStar = filename;
            }
            else
            {
                // Inline disposition carries no file name at all.
                headerValue = new ContentDispositionHeaderValue("inline");
            }

            return headerValue.ToString();
        }

        public string GetContentTypeHeader(HostedFileInfo hostedFileInfo)
        {
            return GetContentTypeHeader(hostedFileInfo.FileName);
        }

        public string GetContentTypeHeader(string filename)
        {
            return new MediaTypeHeaderValue(GetContentType(filename)).ToString();
        }

        private string GetContentType(string filename)
        {
            string extension = Path.GetExtension(filename);
            // The match is case-sensitive and includes the dot returned by Path.GetExtension, so
            // ".MP4" is not caught here and goes to MimeMapping.
            switch (extension)
            {
                case ".mp4":
                    return "video/mp4";
                case ".webm":
                    return "video/webm";
                default:
                    return System.Web.MimeMapping.GetMimeMapping(filename);
            }
        }

        private bool IsMediaFile(string filename)
        {
            var contentType = GetContentType(filename);
            // A name MimeMapping does not know gets application/octet-stream and so is not treated
            // as media.
            return contentType.StartsWith("audio") || contentType.StartsWith("image") || contentType.StartsWith("video");
        }
    }
}
