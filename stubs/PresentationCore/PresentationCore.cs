// Stands in, at run time under Mono only, for the part of WPF's PresentationCore that the image
// import paths use: BitmapCreateOptions, BitmapPalette and its colours. Mono has no WPF.
using System.Collections.Generic;
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// How a decoder creates its frames.
    /// </summary>
    [Flags]
    public enum BitmapCreateOptions
    {
        None = 0,
        PreservePixelFormat = 1,
        DelayCreation = 2,
        IgnoreColorProfile = 4,
        IgnoreImageCache = 8
    }

    /// <summary>
    /// The colour table of an indexed image.
    /// </summary>
    public sealed class BitmapPalette
    {
        public BitmapPalette(IList<Color> colors)
        {
            Colors = new List<Color>(colors).AsReadOnly();
        }

        public IList<Color> Colors { get; }
    }
}

namespace System.Windows.Media
{
    /// <summary>
    /// An sRGB colour with alpha.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public bool Equals(Color other)
        {
            return A == other.A && R == other.R && G == other.G && B == other.B;
        }

        public override bool Equals(object obj)
        {
            return obj is Color other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static bool operator ==(Color left, Color right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Color left, Color right)
        {
            return !left.Equals(right);
        }
    }

    /// <summary>
    /// Named colours.
    /// </summary>
    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
    }
}
