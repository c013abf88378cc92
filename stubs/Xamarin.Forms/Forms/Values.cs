// Stand-in for the Xamarin.Forms value types: Color, Thickness, LayoutOptions, GridLength, Point, Rectangle and plain enums.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    /// <summary>An RGBA colour with components from 0 to 1.</summary>
    public readonly struct Color : IEquatable<Color>
    {
        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
        }

        public double R { get; }

        public double G { get; }

        public double B { get; }

        public double A { get; }

        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color Black => new Color(0, 0, 0, 1);

        public static Color White => new Color(1, 1, 1, 1);

        public static Color Gray => FromUint(0xff808080);

        public static Color Green => FromUint(0xff008000);

        /// <summary>Lightness of the HSL form (0 to 1).</summary>
        public double Luminosity => (Math.Max(R, Math.Max(G, B)) + Math.Min(R, Math.Min(G, B))) / 2;

        public static Color FromUint(uint argb)
        {
            return new Color(((argb >> 16) & 0xff) / 255.0, ((argb >> 8) & 0xff) / 255.0, (argb & 0xff) / 255.0,
                ((argb >> 24) & 0xff) / 255.0);
        }

        /// <summary>"#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" (the '#' may be left out); anything else is Transparent.</summary>
        public static Color FromHex(string hex)
        {
            string h = (hex ?? "").TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char c in h)
                    sb.Append(c).Append(c);
                h = sb.ToString();
            }
            if (h.Length == 6)
                h = "FF" + h;
            if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint argb))
                return Transparent;
            return FromUint(argb);
        }

        /// <summary>The same hue and saturation with the lightness moved by delta.</summary>
        public Color AddLuminosity(double delta)
        {
            double max = Math.Max(R, Math.Max(G, B));
            double min = Math.Min(R, Math.Min(G, B));
            double l = (max + min) / 2;
            double h = 0, s = 0;
            if (max > min)
            {
                double d = max - min;
                s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
                if (max == R)
                    h = (G - B) / d + (G < B ? 6 : 0);
                else if (max == G)
                    h = (B - R) / d + 2;
                else
                    h = (R - G) / d + 4;
                h /= 6;
            }
            l = Clamp(l + delta);
            if (s == 0)
                return new Color(l, l, l, A);
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
            double p = 2 * l - q;
            return new Color(Hue(p, q, h + 1.0 / 3), Hue(p, q, h), Hue(p, q, h - 1.0 / 3), A);
        }

        /// <summary>"#AARRGGBB".</summary>
        public string ToHex()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}",
                Byte(A), Byte(R), Byte(G), Byte(B));
        }

        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;

        public override bool Equals(object obj) => obj is Color c && Equals(c);

        public override int GetHashCode() => HashCode.Combine(R, G, B, A);

        /// <summary>
        /// Gives the hex form here; Xamarin.Forms' Color.ToString lists the A, R, G, B and HSL
        /// components instead.
        /// </summary>
        public override string ToString() => ToHex();

        public static bool operator ==(Color a, Color b) => a.Equals(b);

        public static bool operator !=(Color a, Color b) => !a.Equals(b);

        private static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        private static int Byte(double v) => (int)Math.Round(v * 255);

        private static double Hue(double p, double q, double t)
        {
            if (t < 0)
                t += 1;
            if (t > 1)
                t -= 1;
            if (t < 1.0 / 6)
                return p + (q - p) * 6 * t;
            if (t < 0.5)
                return q;
            if (t < 2.0 / 3)
                return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }
    }

    public readonly struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform)
        {
        }

        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }

        public double Top { get; }

        public double Right { get; }

        public double Bottom { get; }

        public static implicit operator Thickness(double uniform) => new Thickness(uniform);

        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;

        public override bool Equals(object obj) => obj is Thickness t && Equals(t);

        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
    }

    internal enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill
    }

    public readonly struct LayoutOptions
    {
        internal LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        internal LayoutAlignment Alignment { get; }

        internal bool Expands { get; }

        public static LayoutOptions Start => new LayoutOptions(LayoutAlignment.Start, false);

        public static LayoutOptions Center => new LayoutOptions(LayoutAlignment.Center, false);

        public static LayoutOptions End => new LayoutOptions(LayoutAlignment.End, false);

        /// <summary>
        /// Internal here, so code outside this assembly cannot name LayoutOptions.Fill, though
        /// Xamarin.Forms makes it public; FillAndExpand stays public.
        /// </summary>
        internal static LayoutOptions Fill => new LayoutOptions(LayoutAlignment.Fill, false);

        public static LayoutOptions StartAndExpand => new LayoutOptions(LayoutAlignment.Start, true);

        public static LayoutOptions CenterAndExpand => new LayoutOptions(LayoutAlignment.Center, true);

        public static LayoutOptions EndAndExpand => new LayoutOptions(LayoutAlignment.End, true);

        public static LayoutOptions FillAndExpand => new LayoutOptions(LayoutAlignment.Fill, true);
    }

    /// <summary>
    /// Only Star and Auto exist, numbered 0 and 1; Xamarin.Forms also has Absolute and numbers them
    /// Absolute 0, Star 1, Auto 2.
    /// </summary>
    public enum GridUnitType
    {
        Star,
        Auto
    }

    public readonly struct GridLength
    {
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        /// <summary>
        /// Value and GridUnitType are internal here but public in Xamarin.Forms, so callers can
        /// build a GridLength but not read it back.
        /// </summary>
        internal double Value { get; }

        internal GridUnitType GridUnitType { get; }
    }

    public readonly struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// X and Y, and Rectangle's members below, are internal here, while Xamarin.Forms makes
        /// them public.
        /// </summary>
        internal double X { get; }

        internal double Y { get; }
    }

    public readonly struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        internal double X { get; }

        internal double Y { get; }

        internal double Width { get; }

        internal double Height { get; }
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End
    }

    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2
    }

    [Flags]
    public enum TextDecorations
    {
        /// <summary>
        /// Xamarin.Forms also defines Strikethrough, which this stub lacks.
        /// </summary>
        None = 0,
        Underline = 1
    }
}
