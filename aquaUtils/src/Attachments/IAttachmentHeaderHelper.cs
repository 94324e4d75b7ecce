/*
 * Declares builders for the Content-Disposition, Cache-Control and Content-Type header values of
 * attachments, from hosted file info or a filename.
 */
using aqua.Dto.Attachments;

namespace aqua.Utils.Attachments
{
    public interface IAttachmentHeaderHelper
    {
        string GetContentDispositionHeader(HostedFileInfo hostedFileInfo, bool download);
        string GetContentDispositionHeader(string filename, bool download);
        string GetCacheControlHeader();
        string GetContentTypeHeader(HostedFileInfo hostedFileInfo);
        string GetContentTypeHeader(string filename);
    }
}
