// Stand-in of package CocosSharp (not served here) for the headless host.
using System;

namespace CocosSharp
{
    // Headless: the image is not decoded; its pixel size is read from the PNG, GIF, BMP, WebP or JPEG header (1x1 when unknown).
    public class CCTexture2D
    {
        public CCTexture2D(byte[] data)
        {
            var size = ReadSize(data ?? Array.Empty<byte>());
            ContentSizeInPixels = size.Width > 0 && size.Height > 0 ? size : new CCSize(1, 1);
        }

        public CCSurfaceFormat PixelFormat { get; set; } = CCSurfaceFormat.Color;
        public CCSize ContentSizeInPixels { get; }

        static int BE16(byte[] b, int i) => b[i] << 8 | b[i + 1];
        static int LE16(byte[] b, int i) => b[i] | b[i + 1] << 8;
        static int BE32(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

        static CCSize ReadSize(byte[] b)
        {
            int n = b.Length;
            if (n >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return new CCSize(BE32(b, 16), BE32(b, 20));
            if (n >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
                return new CCSize(LE16(b, 6), LE16(b, 8));
            if (n >= 26 && b[0] == 'B' && b[1] == 'M')
                return new CCSize(BitConverter.ToInt32(b, 18), Math.Abs(BitConverter.ToInt32(b, 22)));
            if (n >= 30 && b[0] == 'R' && b[1] == 'I' && b[8] == 'W' && b[9] == 'E' && b[10] == 'B' && b[11] == 'P')
            {
                if (b[15] == ' ') return new CCSize(LE16(b, 26) & 0x3fff, LE16(b, 28) & 0x3fff);
                if (b[15] == 'L') return new CCSize(1 + (b[21] | (b[22] & 0x3f) << 8), 1 + (b[22] >> 6 | b[23] << 2 | (b[24] & 0xf) << 10));
                if (b[15] == 'X') return new CCSize(1 + (b[24] | b[25] << 8 | b[26] << 16), 1 + (b[27] | b[28] << 8 | b[29] << 16));
            }
            if (n >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < n)
                {
                    if (b[i] != 0xFF) { i++; continue; }
                    int marker = b[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return new CCSize(BE16(b, i + 7), BE16(b, i + 5));
                    i += 2 + BE16(b, i + 2);
                }
            }
            return new CCSize(0, 0);
        }
    }
}
