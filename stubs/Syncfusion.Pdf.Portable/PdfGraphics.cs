// Stand-in for Syncfusion's PDF graphics (Syncfusion.Pdf.Graphics): fonts, brushes, pens, images
// and string formats, and a PdfGraphics that records each drawing call to replay it through
// PdfSharpCore when the document is saved.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily
    {
        Helvetica
    }

    [Flags]
    public enum PdfFontStyle
    {
        Regular = 0,
        Bold = 1
    }

    public enum PdfTextAlignment
    {
        Left,
        Center
    }

    /// <summary>
    /// How a string is laid out about its point.
    /// </summary>
    public class PdfStringFormat
    {
        public PdfTextAlignment Alignment { get; set; }
    }

    /// <summary>
    /// A font of a size and style.
    /// </summary>
    public abstract class PdfFont
    {
        XFont font;

        protected PdfFont(float size, PdfFontStyle style)
        {
            Size = size;
            Style = style;
        }

        public float Size { get; }

        public PdfFontStyle Style { get; }

        internal abstract string FamilyName { get; }

        internal XFont ToXFont()
        {
            if (font == null)
            {
                FontResolver.Install();
                XFontStyle style = (Style & PdfFontStyle.Bold) != 0 ? XFontStyle.Bold : XFontStyle.Regular;
                font = new XFont(FamilyName, Size, style, new XPdfFontOptions(PdfFontEncoding.Unicode));
            }
            return font;
        }
    }

    /// <summary>
    /// One of the standard PDF fonts (drawn with a sans-serif TrueType font of this machine).
    /// </summary>
    public class PdfStandardFont : PdfFont
    {
        readonly PdfFontFamily family;

        public PdfStandardFont(PdfFontFamily fontFamily, float size)
            : this(fontFamily, size, PdfFontStyle.Regular)
        {
        }

        public PdfStandardFont(PdfFontFamily fontFamily, float size, PdfFontStyle style)
            : base(size, style)
        {
            family = fontFamily;
        }

        internal override string FamilyName => family.ToString();
    }

    /// <summary>
    /// A TrueType font read from a stream (read from its start, so one stream can make several
    /// fonts); without a stream, the machine's sans-serif.
    /// </summary>
    public class PdfTrueTypeFont : PdfFont
    {
        readonly string familyName;

        public PdfTrueTypeFont(Stream fontStream, float size)
            : this(fontStream, size, PdfFontStyle.Regular)
        {
        }

        public PdfTrueTypeFont(Stream fontStream, float size, PdfFontStyle style)
            : base(size, style)
        {
            if (fontStream == null)
            {
                // No font file in the app (its embedded font is missing): the machine's sans-serif.
                familyName = PdfFontFamily.Helvetica.ToString();
                return;
            }
            if (fontStream.CanSeek)
            {
                fontStream.Position = 0;
            }
            var bytes = new MemoryStream();
            fontStream.CopyTo(bytes);
            familyName = FontResolver.Register(bytes.ToArray());
        }

        internal override string FamilyName => familyName;
    }

    /// <summary>
    /// A solid colour to fill with.
    /// </summary>
    public class PdfBrush
    {
        internal PdfBrush(XColor color)
        {
            Color = color;
        }

        internal XColor Color { get; }
    }

    /// <summary>
    /// The named brushes.
    /// </summary>
    public static class PdfBrushes
    {
        public static PdfBrush Black { get; } = new PdfBrush(XColor.FromArgb(0, 0, 0));

        public static PdfBrush DarkGray { get; } = new PdfBrush(XColor.FromArgb(169, 169, 169));

        public static PdfBrush White { get; } = new PdfBrush(XColor.FromArgb(255, 255, 255));
    }

    /// <summary>
    /// A line of a brush's colour and a width.
    /// </summary>
    public class PdfPen
    {
        public PdfPen(PdfBrush brush, float width)
        {
            Brush = brush;
            Width = width;
        }

        internal PdfBrush Brush { get; }

        internal float Width { get; }
    }

    /// <summary>
    /// A bitmap image (PNG, JPEG, ...).
    /// </summary>
    public class PdfImage
    {
        PdfImage(byte[] bytes)
        {
            Image = XImage.FromStream(() => new MemoryStream(bytes));
        }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int Width => Image.PixelWidth;

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public int Height => Image.PixelHeight;

        internal XImage Image { get; }

        public static PdfImage FromStream(Stream stream)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return new PdfImage(bytes.ToArray());
        }
    }

    /// <summary>
    /// The drawing surface of a page or template: each call is kept and drawn when the document is
    /// saved. Coordinates are in points from the top-left corner.
    /// </summary>
    public class PdfGraphics
    {
        readonly List<Action<XGraphics>> calls = new List<Action<XGraphics>>();

        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point)
        {
            DrawString(s, font, brush, point, null);
        }

        /// <summary>
        /// Draws the text with its top at point.Y, starting at point.X, or centred on it.
        /// </summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point, PdfStringFormat format)
        {
            XStringFormat layout = format?.Alignment == PdfTextAlignment.Center ? XStringFormats.TopCenter : XStringFormats.TopLeft;
            calls.Add(gfx => gfx.DrawString(s ?? string.Empty, font.ToXFont(), new XSolidBrush(brush.Color), new XRect(point.X, point.Y, 0, 0), layout));
            Extend(point.X, point.Y + font.Size * 1.2f);
        }

        /// <summary>
        /// Strokes the rectangle's outline with the pen.
        /// </summary>
        public void DrawRectangle(PdfPen pen, RectangleF rectangle)
        {
            calls.Add(gfx => gfx.DrawRectangle(new XPen(pen.Brush.Color, pen.Width), rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
            Extend(rectangle.X + rectangle.Width + pen.Width / 2, rectangle.Y + rectangle.Height + pen.Width / 2);
        }

        /// <summary>
        /// Draws the image at its own size.
        /// </summary>
        public void DrawImage(PdfImage image, PointF point)
        {
            calls.Add(gfx => gfx.DrawImage(image.Image, point.X, point.Y));
            Extend(point.X + (float)image.Image.PointWidth, point.Y + (float)image.Image.PointHeight);
        }

        public void DrawImage(PdfImage image, PointF point, SizeF size)
        {
            DrawImage(image, point.X, point.Y, size.Width, size.Height);
        }

        public void DrawImage(PdfImage image, float x, float y, float width, float height)
        {
            calls.Add(gfx => gfx.DrawImage(image.Image, x, y, width, height));
            Extend(x + width, y + height);
        }

        /// <summary>
        /// How far right and down the drawing reaches.
        /// </summary>
        internal SizeF Extent { get; private set; }

        void Extend(float right, float bottom)
        {
            Extent = new SizeF(Math.Max(Extent.Width, right), Math.Max(Extent.Height, bottom));
        }

        internal void Draw(XGraphics gfx)
        {
            foreach (var call in calls)
            {
                call(gfx);
            }
        }
    }
}
