/*
 * Compresses bytes or UTF-8 text with GZip and expands them again, with Base64 wrappers so the
 * result fits a text column. String and Base64 methods pass null through as null, then delegate to
 * the two byte-array methods.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace aqua.Utils
{
    /// <summary>
    /// GZip compression of byte arrays and strings, optionally as Base64 text (for storing in text columns).
    /// </summary>
    public static class CompressionHelper
    {
        public static byte[] CompressByteArray(byte[] _data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                // leaveOpen is true and the GZip stream is disposed before ToArray, so its final
                // block is flushed into output while output is still readable.
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress, true))
                {
                    // No null check here: a null array throws, unlike the Base64 wrapper.
                    gzip.Write(_data, 0, _data.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] ExpandByteArray(byte[] _compressed)
        {
            using (MemoryStream input = new MemoryStream(_compressed))
            using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                // Reads until the end of the GZip data; input not produced by CompressByteArray
                // fails here.
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        public static string CompressByteArrayToBase64(byte[] _data)
        {
            return _data == null ? null : Convert.ToBase64String(CompressByteArray(_data));
        }

        public static byte[] ExpandByteArrayFromBase64(string _base64)
        {
            return _base64 == null ? null : ExpandByteArray(Convert.FromBase64String(_base64));
        }

        /// <summary>
        /// Compresses the UTF-8 bytes of the text; see <see cref="ExpandStringFromBase64"/>.
        /// </summary>
        public static string CompressStringToBase64(string _text)
        {
            return _text == null ? null : CompressByteArrayToBase64(Encoding.UTF8.GetBytes(_text));
        }

        public static string ExpandStringFromBase64(string _base64)
        {
            // Must mirror CompressStringToBase64: UTF-8 in, UTF-8 out.
            return _base64 == null ? null : Encoding.UTF8.GetString(ExpandByteArrayFromBase64(_base64));
        }
    }
}
