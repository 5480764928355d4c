// Stand-in of package ExifLib (not served here) for the headless host.
using System;
using System.IO;

namespace ExifLib
{
    public class JpegInfo
    {
        public bool IsValid;
        public int FileSize;
        public int Width;
        public int Height;
        public ExifOrientation Orientation = ExifOrientation.Undefined;
    }

    public enum ExifOrientation { Undefined = 0, TopLeft = 1, TopRight = 2, BottomRight = 3, BottomLeft = 4, LeftTop = 5, RightTop = 6, RightBottom = 7, LeftBottom = 8 }

    // Reads the frame size from the SOF marker and the orientation from the EXIF block.
    public static class ExifReader
    {
        public static JpegInfo ReadJpeg(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            var b = ms.ToArray();
            var info = new JpegInfo { FileSize = b.Length };
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return info;
            info.IsValid = true;
            int i = 2;
            while (i + 4 <= b.Length && b[i] == 0xFF)
            {
                int marker = b[i + 1], len = b[i + 2] << 8 | b[i + 3];
                if (marker == 0xD9 || marker == 0xDA) break;
                if (marker == 0xE1 && i + 10 < b.Length && b[i + 4] == 'E' && b[i + 5] == 'x' && b[i + 6] == 'i' && b[i + 7] == 'f')
                    info.Orientation = ReadOrientation(b, i + 10, Math.Min(b.Length, i + 2 + len));
                else if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC && i + 9 <= b.Length)
                {
                    info.Height = b[i + 5] << 8 | b[i + 6];
                    info.Width = b[i + 7] << 8 | b[i + 8];
                }
                i += 2 + len;
            }
            return info;
        }

        static ExifOrientation ReadOrientation(byte[] b, int tiff, int end)
        {
            if (tiff + 8 > end) return ExifOrientation.Undefined;
            bool le = b[tiff] == 'I';
            int U16(int p) => le ? b[p] | b[p + 1] << 8 : b[p] << 8 | b[p + 1];
            int U32(int p) => le ? b[p] | b[p + 1] << 8 | b[p + 2] << 16 | b[p + 3] << 24 : b[p] << 24 | b[p + 1] << 16 | b[p + 2] << 8 | b[p + 3];
            int ifd = tiff + U32(tiff + 4);
            if (ifd + 2 > end) return ExifOrientation.Undefined;
            int count = U16(ifd);
            for (int e = ifd + 2; e + 12 <= end && count-- > 0; e += 12)
                if (U16(e) == 0x0112) return (ExifOrientation)U16(e + 8);
            return ExifOrientation.Undefined;
        }
    }
}
