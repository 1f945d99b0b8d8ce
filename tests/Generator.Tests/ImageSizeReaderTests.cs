using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

namespace AlraVan.Tests
{
    public class ImageSizeReaderTests
    {
        /// <summary>
        /// Files go under Root/images, so reusing a name overwrites the earlier file.
        /// </summary>
        private static string Write(string name, params byte[] bytes)
        {
            var path = Path.Combine(TestEnvironment.Root, "images", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Only the RIFF and WEBP tags, the chunk tag and the payload are set. Both size fields
        /// stay zero, so the reader must find the dimensions without them.
        /// </summary>
        private static byte[] Webp(string chunk, params byte[] payload)
        {
            var bytes = new byte[30];
            Encoding.ASCII.GetBytes("RIFF").CopyTo(bytes, 0);
            Encoding.ASCII.GetBytes("WEBP" + chunk).CopyTo(bytes, 8);
            // The payload starts after the chunk tag and its size field and can hold at most 10
            // bytes. A longer one makes CopyTo throw.
            payload.CopyTo(bytes, 20);
            return bytes;
        }

        [Fact]
        public void GetDimensions_ReadsPngJpegAndWebpHeaders()
        {
            var png = TestEnvironment.Png(Path.Combine(TestEnvironment.Root, "images", "a.png"), 640, 480);
            var jpeg = Write("a.jpg", 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x00, 0x00, 0xFF, 0xC0, 0x00, 0x11, 0x08, 0x02, 0x05, 0x01, 0x2C);
            var lossy = Write("lossy.webp", Webp("VP8 ", 0, 0, 0, 0, 0, 0, 0x2C, 0x01, 0x05, 0x02));
            // 300x517 无损，带 alpha 位：(w-1) | (h-1) << 14 | 1 << 28
            var lossless = Write("lossless.webp", Webp("VP8L", 0x2F, 0x2B, 0x01, 0x81, 0x10, 0xFF));
            var extended = Write("extended.webp", Webp("VP8X", 0x10, 0, 0, 0, 0x2B, 0x01, 0x00, 0x04, 0x02, 0x00));

            Assert.Equal(new Vector2Int(640, 480), ImageSizeReader.GetDimensions(png));
            Assert.Equal(new Vector2Int(300, 517), ImageSizeReader.GetDimensions(jpeg));
            // Each WebP chunk type stores the size in its own layout, and all three must give the
            // same 300x517.
            Assert.Equal(new Vector2Int(300, 517), ImageSizeReader.GetDimensions(lossy));
            Assert.Equal(new Vector2Int(300, 517), ImageSizeReader.GetDimensions(lossless));
            Assert.Equal(new Vector2Int(300, 517), ImageSizeReader.GetDimensions(extended));
            // Truncated or unsupported files yield zero rather than an exception.
            Assert.Equal(Vector2Int.zero, ImageSizeReader.GetDimensions(Write("bad.png", 1, 2, 3)));
            Assert.Equal(Vector2Int.zero, ImageSizeReader.GetDimensions(Write("a.gif", 0x47, 0x49, 0x46)));
        }
    }
}
