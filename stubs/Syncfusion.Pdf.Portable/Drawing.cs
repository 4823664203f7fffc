// Stand-in for Syncfusion.Drawing (Syncfusion's PDF library): the point, size and rectangle that
// PDF drawing calls take, in points.
namespace Syncfusion.Drawing
{
    /// <summary>
    /// A point.
    /// </summary>
    public struct PointF
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }
    }

    /// <summary>
    /// A width and a height.
    /// </summary>
    public struct SizeF
    {
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }

        public float Height { get; set; }
    }

    /// <summary>
    /// A rectangle: its top-left corner and its size.
    /// </summary>
    public struct RectangleF
    {
        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }
    }
}
