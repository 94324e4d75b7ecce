/*
 * Adds zip entries from a string or a byte array by copying the content through a MemoryStream
 * into a newly created entry.
 */
using System.IO;
using System.IO.Compression;

namespace aqua.Utils
{
    public static class ZipArchiveExtension
    {
        public static void AddEntry(this ZipArchive _zip, string _pathInZip, string _content)
        {
            using MemoryStream sContent = new();
            StreamWriter writerX = new(sContent);
            writerX.Write(_content);
            writerX.Flush();
            // Rewinds after writing; without this, CopyTo would start at the end and the entry
            // would be empty.
            sContent.Position = 0;

            using Stream s = _zip.CreateEntry(_pathInZip).Open();
            sContent.CopyTo(s);
        }

        public static void AddEntry(this ZipArchive _zip, string _pathInZip, byte[] content)
        {
            var zipEntry = _zip.CreateEntry(_pathInZip);
            using (var content2 = new MemoryStream(content))
            {
                using Stream s = zipEntry.Open();
                content2.CopyTo(s);
            }
        }
    }
}
