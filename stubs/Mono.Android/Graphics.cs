// Stand-in of Mono.Android (the Android platform binding, not served here): Android.Graphics and Android.Graphics.Drawables, only the members the head calls.
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { A = (byte)(argb >> 24); R = (byte)(argb >> 16); G = (byte)(argb >> 8); B = (byte)argb; }
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Transparent => new Color(0);
        public static Color Argb(int alpha, int red, int green, int blue) => new Color((byte)red, (byte)green, (byte)blue, (byte)alpha);
        public static implicit operator int(Color color) => color.A << 24 | color.R << 16 | color.G << 8 | color.B;
    }

    public class ColorFilter : Java.Lang.Object { }

    public class LightingColorFilter : ColorFilter
    {
        /// <summary>
        /// Both factors are ignored, so this filter changes nothing.
        /// </summary>
        public LightingColorFilter(int mul, int add) { }
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode { Clamp = 0, Repeat = 1, Mirror = 2 }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile) { }
    }

    public class Paint : Java.Lang.Object
    {
        public bool Dither { get; set; }
        public Shader Shader { get; private set; }
        public virtual Shader SetShader(Shader shader) => Shader = shader;
    }

    public class Canvas : Java.Lang.Object
    {
        public virtual void DrawPaint(Paint paint) { }
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface() { }
        /// <summary>
        /// The path is ignored: any asset name gives a typeface and none fails, while Android
        /// throws when the font asset is missing.
        /// </summary>
        public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface();
    }

    public class Point : Java.Lang.Object
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class Matrix : Java.Lang.Object
    {
        public bool PostRotate(float degrees) => true;
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat() { }
            public static CompressFormat Png { get; } = new CompressFormat();
            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }

        public sealed class Config : Java.Lang.Object
        {
            Config() { }
            public static Config Argb8888 { get; } = new Config();
        }

        internal Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);
        /// <summary>
        /// The rotation in the matrix is not applied, so width and height never swap; on Android, a
        /// 100 by 50 source turned by 90 degrees gives 50 by 100.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter) => new Bitmap(width, height);
        /// <summary>
        /// Nothing is written to the stream, yet true is returned, while Android writes the encoded
        /// image.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream) => true;
        public void Recycle() { }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Any existing file gives a 1 by 1 bitmap, even one that isn't an image, while Android
        /// decodes the real size and returns null for data it can't decode.
        /// </summary>
        public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? new Bitmap(1, 1) : null;
        public static Bitmap DecodeStream(Stream stream) => stream == null ? null : new Bitmap(1, 1);
        public static Bitmap DecodeResource(Resources res, int id) => new Bitmap(1, 1);
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public virtual int Alpha { get; set; } = 255;
        public virtual ColorFilter ColorFilter { get; private set; }
        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;
        public virtual void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;
        public virtual Drawable Mutate() => this;
        public void SetBounds(int left, int top, int right, int bottom) { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public virtual Color Color { get; set; }
    }

    public class GradientDrawable : Drawable
    {
        public virtual void SetColor(int argb) { }
        public virtual void SetCornerRadius(float radius) { }
        public virtual void SetStroke(int width, int color) { }
    }
}
