using System;
using QuasaRia.Core.Utilities;
using Xunit;

namespace QuasaRia.Tests.Core
{
    public class CompressionHelperTests
    {
        [Fact]
        public void CompressedTextDecompressesToTheSameText()
        {
            string text = "Report JSON " + new string('x', 500);

            byte[] compressed = CompressionHelper.Compress(text);

            Assert.True(compressed.Length < text.Length);
            Assert.Equal(text, CompressionHelper.Decompress(compressed));
        }

        [Fact]
        public void EmptyTextIsRefused()
        {
            Assert.ThrowsAny<Exception>(() => CompressionHelper.Compress(""));
        }
    }
}
