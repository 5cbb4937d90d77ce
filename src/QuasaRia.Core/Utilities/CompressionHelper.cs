/*
 * Converts between strings and GZip-compressed bytes, using UTF-8 in both directions, so
 * Decompress(Compress(s)) returns s. Compress rejects null or empty input; Decompress rejects only
 * null.
 */
using QuasaRia.Core.Contracts;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace QuasaRia.Core.Utilities
{
    public static class CompressionHelper
    {
        public static byte[] Compress(string uncompressed)
        {
            Contract.RequiresNotNullOrEmpty(uncompressed, nameof(uncompressed));

            using (MemoryStream input = new MemoryStream(Encoding.UTF8.GetBytes(uncompressed)))
            {
                using (MemoryStream compressedOutput = new MemoryStream())
                {
                    using (GZipStream compressionStream = new GZipStream(compressedOutput, CompressionMode.Compress))
                    {
                        // The GZip stream must be disposed before ToArray so that its final block
                        // and footer are flushed into compressedOutput; otherwise the bytes are
                        // truncated.
                        input.CopyTo(compressionStream);
                    }

                    // ToArray still works on a MemoryStream that the GZip stream has closed.
                    return compressedOutput.ToArray();
                }
            }
        }

        public static string Decompress(byte[] compressed)
        {
            Contract.RequiresNotNull(compressed, nameof(compressed));

            using (MemoryStream input = new MemoryStream(compressed))
            {
                using (MemoryStream uncompressedOutput = new MemoryStream())
                {
                    using (GZipStream compressionStream = new GZipStream(input, CompressionMode.Decompress))
                    {
                        // Invalid GZip data throws here. The UTF-8 decode assumes the bytes came
                        // from Compress.
                        compressionStream.CopyTo(uncompressedOutput);
                        return Encoding.UTF8.GetString(uncompressedOutput.ToArray());
                    }
                }
            }
        }
    }
}
