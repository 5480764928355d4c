// Stand-in of package CocosSharp (+ CocosSharp.Forms; not served here) for the headless host.
namespace CocosSharp
{
    public struct CCPoint
    {
        public static readonly CCPoint Zero = new CCPoint(0, 0);
        public static readonly CCPoint AnchorLowerLeft = new CCPoint(0, 0);
        public float X, Y;
        public CCPoint(float x, float y) { X = x; Y = y; }
        public override string ToString() => $"CCPoint : (x={X}, y={Y})";
    }

    public struct CCSize
    {
        public float Width, Height;
        public CCSize(float width, float height) { Width = width; Height = height; }
    }

    public struct CCSizeI
    {
        public int Width, Height;
        public CCSizeI(int width, int height) { Width = width; Height = height; }
    }

    public struct CCRect
    {
        public CCPoint Origin;
        public CCSize Size;
        public CCRect(float x, float y, float width, float height) { Origin = new CCPoint(x, y); Size = new CCSize(width, height); }
    }

    public struct CCColor4B
    {
        public static readonly CCColor4B White = new CCColor4B(255, 255, 255);
        public byte R, G, B, A;
        public CCColor4B(byte red, byte green, byte blue, byte alpha = 255) { R = red; G = green; B = blue; A = alpha; }
    }

    public enum CCSurfaceFormat { Color, Bgr565, Bgra5551, Bgra4444, Dxt1, Dxt3, Dxt5, NormalizedByte2, NormalizedByte4, Rgba1010102, Rg32, Rgba64, Alpha8, Single, Vector2, Vector4, HalfSingle, HalfVector2, HalfVector4, HdrBlendable }

    public enum CCLineCap { Butt, Round, Square }
}
