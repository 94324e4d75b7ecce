// Small stand-in for the RemotingCompression library (.NET Remoting channel sinks that compress the
// message stream), written from this project's callers.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.Remoting.Channels;

namespace RemotingCompression
{
    /// <summary>
    /// Shared parts of the client and server sinks: the transport headers that mark a compressed
    /// stream, the threshold setting, and the GZip packing.
    /// </summary>
    internal static class CompressionHelper
    {
        /// <summary>Transport header set on a request or response whose body is GZip compressed.</summary>
        internal const string CompressedHeader = "X-Compress";

        /// <summary>Transport header by which a client tells the server that it can read compressed responses.</summary>
        internal const string AcceptCompressionHeader = "X-Accept-Compress";

        /// <summary>Value of both headers.</summary>
        internal const string GZip = "gzip";

        /// <summary>Name of the provider property that holds the threshold in bytes.</summary>
        internal const string ThresholdProperty = "compressionThreshold";

        /// <summary>
        /// Reads the threshold (bytes) from the provider properties. Streams longer than it are
        /// compressed; without the property every non-empty stream is.
        /// </summary>
        internal static int ReadThreshold(IDictionary properties)
        {
            if (properties == null || !properties.Contains(ThresholdProperty) || properties[ThresholdProperty] == null)
            {
                return 0;
            }
            return Convert.ToInt32(properties[ThresholdProperty], CultureInfo.InvariantCulture);
        }

        internal static bool IsMarked(ITransportHeaders headers, string name)
        {
            object value = headers == null ? null : headers[name];
            return value != null && string.Equals(value.ToString(), GZip, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Copies the rest of the stream into a memory stream positioned at its start.</summary>
        internal static MemoryStream Buffer(Stream stream)
        {
            MemoryStream buffer = new MemoryStream();
            stream.CopyTo(buffer);
            buffer.Position = 0;
            return buffer;
        }

        internal static MemoryStream Compress(MemoryStream plain)
        {
            MemoryStream packed = new MemoryStream();
            using (GZipStream zip = new GZipStream(packed, CompressionMode.Compress, true))
            {
                plain.CopyTo(zip);
            }
            packed.Position = 0;
            return packed;
        }

        /// <summary>Decompresses and closes the packed stream (which frees a client's HTTP connection).</summary>
        internal static MemoryStream Decompress(Stream packed)
        {
            MemoryStream plain = new MemoryStream();
            using (GZipStream zip = new GZipStream(packed, CompressionMode.Decompress, false))
            {
                zip.CopyTo(plain);
            }
            plain.Position = 0;
            return plain;
        }

        /// <summary>
        /// Compresses the stream when it is longer than the threshold and marks the headers;
        /// otherwise hands back the stream unchanged.
        /// </summary>
        internal static Stream CompressIfOverThreshold(Stream stream, ITransportHeaders headers, int threshold)
        {
            if (stream == null)
            {
                return null;
            }
            MemoryStream plain = Buffer(stream);
            if (plain.Length <= threshold)
            {
                return plain;
            }
            headers[CompressedHeader] = GZip;
            return Compress(plain);
        }

        /// <summary>Decompresses the stream when the headers mark it as compressed.</summary>
        internal static Stream DecompressIfMarked(Stream stream, ITransportHeaders headers)
        {
            if (stream == null || !IsMarked(headers, CompressedHeader))
            {
                return stream;
            }
            return Decompress(stream);
        }
    }
}
