/*
 * Reads the pixel dimensions of PNG, JPEG and WebP files by parsing only their headers, and picks
 * the parser from the lowercased extension rather than from the content. An unknown extension, a
 * missing file, a bad signature or a parse exception all end as Vector2Int.zero, so callers treat
 * zero as an unknown size. GetImageInfo wraps the result in a TextureFileInfo whose relative path
 * is just the file name.
 */
using System;
using System.IO;
using UnityEngine;

namespace AlraVan
{
    public static class ImageSizeReader
    {
        public static Vector2Int GetDimensions(string filePath)
        {
            if (!File.Exists(filePath))
                return Vector2Int.zero;

            string ext = Path.GetExtension(filePath).ToLower();

            try
            {
                switch (ext)
                {
                    case ".png":
                        return ReadPngDimensions(filePath);
                    case ".jpg":
                    case ".jpeg":
                        return ReadJpegDimensions(filePath);
                    case ".webp":
                        return ReadWebpDimensions(filePath);
                    default:
                        return Vector2Int.zero;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[ImageSizeReader] 读取图片尺寸失败 {filePath}: {ex.Message}");
                return Vector2Int.zero;
            }
        }

        private static Vector2Int ReadPngDimensions(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] header = new byte[24];
                if (fs.Read(header, 0, 24) < 24)
                    return Vector2Int.zero;

                // Only the first four signature bytes are checked. Bytes 8–15 hold the IHDR chunk
                // length and type, so width and height follow as big-endian 32-bit values at
                // offsets 16 and 20; for example the bytes 00 00 02 80 give 640.
                if (header[0] != 0x89 || header[1] != 0x50 || header[2] != 0x4E || header[3] != 0x47)
                    return Vector2Int.zero;

                int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
                int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];

                return new Vector2Int(width, height);
            }
        }

        private static Vector2Int ReadJpegDimensions(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                if (fs.ReadByte() != 0xFF || fs.ReadByte() != 0xD8)
                    return Vector2Int.zero;

                // Scans byte by byte for the 0xFF marker prefix; any repeated 0xFF bytes are fill
                // and are skipped before the real marker code is read.
                while (fs.Position < fs.Length)
                {
                    int b = fs.ReadByte();
                    if (b != 0xFF) continue;

                    int marker = fs.ReadByte();
                    while (marker == 0xFF)
                        marker = fs.ReadByte();

                    // Start-of-frame markers lie in 0xC0–0xCF, except 0xC4, 0xC8 and 0xCC, which
                    // share that range but carry no frame size.
                    if (marker >= 0xC0 && marker <= 0xCF &&
                        marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        // Skips the 2-byte segment length and the 1-byte sample precision. Height
                        // and then width follow big-endian, so FF C0 00 11 08 01 E0 02 80 yields
                        // 640 by 480.
                        fs.Seek(3, SeekOrigin.Current);
                        byte[] dimBytes = new byte[4];
                        fs.Read(dimBytes, 0, 4);

                        int height = (dimBytes[0] << 8) | dimBytes[1];
                        int width = (dimBytes[2] << 8) | dimBytes[3];

                        return new Vector2Int(width, height);
                    }

                    if (marker == 0xD9) break;

                    // Stuffed 0x00 bytes and the restart and start-of-image markers have no length
                    // field. All other markers do, and that length counts its own two bytes, hence
                    // the skip of segLen - 2.
                    if (marker != 0x00 && (marker < 0xD0 || marker > 0xD9))
                    {
                        byte[] lenBytes = new byte[2];
                        fs.Read(lenBytes, 0, 2);
                        int segLen = (lenBytes[0] << 8) | lenBytes[1];
                        fs.Seek(segLen - 2, SeekOrigin.Current);
                    }
                }
            }

            return Vector2Int.zero;
        }

        private static Vector2Int ReadWebpDimensions(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] header = new byte[30];
                if (fs.Read(header, 0, 30) < 30)
                    return Vector2Int.zero;

                if (header[0] != 0x52 || header[1] != 0x49 || header[2] != 0x46 || header[3] != 0x46)
                    return Vector2Int.zero;

                if (header[8] != 0x57 || header[9] != 0x45 || header[10] != 0x42 || header[11] != 0x50)
                    return Vector2Int.zero;

                // Bytes 0–11 hold the RIFF and WEBP tags; bytes 12–15 name the first chunk, whose
                // data begins at byte 20.
                if (header[12] == 0x56 && header[13] == 0x50 && header[14] == 0x38)
                {
                    // Lossy VP8 data starts with a 3-byte frame tag and a 3-byte start code. Width
                    // and height follow as little-endian 16-bit values at offsets 26 and 28; their
                    // top two bits hold scaling, hence the 0x3FFF mask. For example 80 02 gives
                    // 640.
                    if (header[15] == 0x20)
                    {
                        int width = (header[26] | (header[27] << 8)) & 0x3FFF;
                        int height = (header[28] | (header[29] << 8)) & 0x3FFF;
                        return new Vector2Int(width, height);
                    }
                    else if (header[15] == 0x4C)
                    {
                        // Lossless VP8L data has a signature byte at offset 20, then width minus
                        // one in the low 14 bits starting at byte 21, so one is added back.
                        int width = ((header[21] | (header[22] << 8) | (header[23] << 16)) & 0x3FFF) + 1;
                        int height = ((header[22] >> 6) | (header[23] << 2) | ((header[24] << 10) & 0x3FFF)) + 1;
                        return new Vector2Int(width, height);
                    }
                    else if (header[15] == 0x58)
                    {
                        // Extended "VP8X" stores canvas size minus one in little-endian 24-bit fields.
                        int width = (header[24] | (header[25] << 8) | (header[26] << 16)) + 1;
                        int height = (header[27] | (header[28] << 8) | (header[29] << 16)) + 1;
                        return new Vector2Int(width, height);
                    }
                }
            }

            return Vector2Int.zero;
        }

        public static long GetFileSize(string filePath)
        {
            if (!File.Exists(filePath))
                return 0;
            return new FileInfo(filePath).Length;
        }

        public static TextureFileInfo GetImageInfo(string filePath)
        {
            if (!File.Exists(filePath))
                return null;

            var dims = GetDimensions(filePath);

            return new TextureFileInfo
            {
                fullPath = filePath,
                relativePath = Path.GetFileName(filePath),
                fileName = Path.GetFileName(filePath),
                width = dims.x,
                height = dims.y,
                selected = true
            };
        }
    }
}
