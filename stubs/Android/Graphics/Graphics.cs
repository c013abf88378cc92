// Stand-in for Android.Graphics and Android.Graphics.Drawables: colours, paths, bitmaps and drawables as plain values (no drawing).
using System;
using System.IO;
using Android.Content.Res;
using Android.Views;

namespace Android.Graphics
{
    public readonly struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public byte A => (byte)(argb >> 24);

        public byte R => (byte)(argb >> 16);

        public byte G => (byte)(argb >> 8);

        public byte B => (byte)argb;

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(((alpha & 0xff) << 24) | ((red & 0xff) << 16) | ((green & 0xff) << 8) | (blue & 0xff));
        }

        public int ToArgb() => argb;

        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    /// <summary>A drawing surface of a size; drawn paths are only counted.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public int DrawCount { get; private set; }

        public void DrawPath(Path path, Paint paint)
        {
            DrawCount++;
        }
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }

        public float StrokeWidth { get; set; }

        public Color Color { get; set; }

        public Style PaintStyle { get; private set; } = Style.Fill;

        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }

        public sealed class Style : Java.Lang.Object
        {
            private readonly string name;

            private Style(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Each read builds a new Style that equals no other object, so two reads of Fill
            /// compare unequal here. On Android, FILL is a single enum constant.
            /// </summary>
            public static Style Fill => new Style("FILL");

            public static Style Stroke => new Style("STROKE");

            public override string ToString() => name;
        }
    }

    public class Path : Java.Lang.Object
    {
        public int ContourCount { get; private set; }

        public void AddRoundRect(RectF rect, float rx, float ry, Direction dir)
        {
            // Only counts the call: the rectangle, radii and direction are ignored and no geometry
            // is kept. Android adds a rounded-rectangle contour.
            ContourCount++;
        }

        public sealed class Direction : Java.Lang.Object
        {
            private readonly string name;

            private Direction(string name)
            {
                this.name = name;
            }

            public static Direction Cw => new Direction("CW");

            public override string ToString() => name;
        }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; }

        public float Top { get; }

        public float Right { get; }

        public float Bottom { get; }
    }

    /// <summary>An image of a size (no pixels are kept).</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            // There is no check on the sizes, so zero or negative ones still give a Bitmap here,
            // where Android throws IllegalArgumentException.
            return new Bitmap(dstWidth, dstHeight);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Reads the size of a PNG; null for anything else (as Android answers undecodable data).</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var header = new byte[24];
            int read = 0;
            while (read < header.Length)
            {
                int n = stream.Read(header, read, header.Length - read);
                if (n <= 0)
                    break;
                read += n;
            }
            if (read < 24 || header[0] != 0x89 || header[1] != (byte)'P' || header[2] != (byte)'N' || header[3] != (byte)'G')
                return null;
            int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
            int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
            return new Bitmap(width, height);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public enum ShapeType
    {
        Rectangle = 0
    }

    public abstract class Drawable : Java.Lang.Object
    {
    }

    /// <summary>A shape with a stroke and corner radius; the values stay readable.</summary>
    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }

        public float CornerRadius { get; private set; }

        public int StrokeWidth { get; private set; }

        public Color StrokeColor { get; private set; }

        public int[] Padding { get; private set; } = new int[4];

        public void SetShape(ShapeType shape) => Shape = shape;

        public void SetCornerRadius(float radius) => CornerRadius = radius;

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            Padding = new[] { left, top, right, bottom };
        }
    }

    public class BitmapDrawable : Drawable
    {
        /// <summary>
        /// res is ignored, so no target density is taken from it as Android does.
        /// </summary>
        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public GravityFlags Gravity { get; set; }
    }

    public class LayerDrawable : Drawable
    {
        public LayerDrawable(Drawable[] layers)
        {
            Layers = (Drawable[])layers.Clone();
        }

        public Drawable[] Layers { get; }

        /// <summary>
        /// Empty: the insets are dropped, whereas Android applies them to that layer's bounds.
        /// </summary>
        public void SetLayerInset(int index, int l, int t, int r, int b)
        {
        }
    }
}
