using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    /// <summary>
    /// Icons and images embedded in this program (pack URIs), overlaid and tinted for the folder
    /// browser.
    /// </summary>
    public static class IconsUtil
    {
        public const int SMALL_ICON_SIZE = 16;
        public const int LARGE_ICON_SIZE = 32;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Pastes overlay into the bottom-left or bottom-right corner of original drawn at 16 or 32
        /// pixels; on the right a white overlay pixel keeps the icon's pixel.
        /// </summary>
        private static Bitmap InnerDrawOverlayIcon(Image original, Image overlay, bool isLarge, bool overlayLeft)
        {
            var size = isLarge ? LARGE_ICON_SIZE : SMALL_ICON_SIZE;
            var finalIcon = new Bitmap(original, new Size(size, size));
            var overlayIcon = new Bitmap(overlay);
            var x0 = overlayLeft ? 0 : Math.Max(0, finalIcon.Width - overlayIcon.Width);
            var y0 = Math.Max(0, finalIcon.Height - overlayIcon.Height);
            for (var y = 0; y < overlayIcon.Height; y++)
            {
                for (var x = 0; x < overlayIcon.Width; x++)
                {
                    var overlayPixel = overlayIcon.GetPixel(x, y);
                    if (!overlayLeft && overlayPixel.R == 255 && overlayPixel.G == 255 && overlayPixel.B == 255)
                    {
                        continue;
                    }
                    finalIcon.SetPixel(x0 + x, y0 + y, overlayPixel);
                }
            }
            return finalIcon;
        }

        /// <summary>
        /// Converts from RGB to HSV: hue 0-360, saturation and value 0-1.
        /// </summary>
        private static void ColorToHSV(Color color, out double hue, out double saturation, out double value)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));
            hue = color.GetHue();
            saturation = (max == 0) ? 0 : 1d - (1d * min / max);
            value = max / 255d;
        }

        /// <summary>
        /// Converts from HSV to RGB.
        /// </summary>
        private static Color ColorFromHSV(double hue, double saturation, double value)
        {
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);
            value = value * 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - f * saturation));
            int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));
            switch (hi)
            {
                case 0: return Color.FromArgb(255, v, t, p);
                case 1: return Color.FromArgb(255, q, v, p);
                case 2: return Color.FromArgb(255, p, v, t);
                case 3: return Color.FromArgb(255, p, q, v);
                case 4: return Color.FromArgb(255, t, p, v);
                default: return Color.FromArgb(255, v, p, q);
            }
        }

        /// <summary>
        /// Overlays in the bottom-left corner.
        /// </summary>
        public static Icon GetOverlayIcon(Image originalIcon, Image overlay, bool isLarge)
        {
            using (var bitmap = InnerDrawOverlayIcon(originalIcon, overlay, isLarge, true))
            {
                var hIcon = bitmap.GetHicon();
                try
                {
                    return (Icon)Icon.FromHandle(hIcon).Clone();
                }
                finally
                {
                    DestroyIcon(hIcon);
                }
            }
        }

        /// <summary>
        /// Draws an image of any size tinted with color: each pixel keeps its brightness and takes
        /// the color's hue and saturation.
        /// </summary>
        public static Bitmap DrawIconColor(Image image, Color color)
        {
            Bitmap bitmap = new Bitmap(image);
            BitmapData bmData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            int size = Math.Abs(bmData.Stride) * bitmap.Height;
            byte[] pixels = new byte[size];
            Marshal.Copy(bmData.Scan0, pixels, 0, size);
            ColorToHSV(color, out double hue, out double saturation, out double value);
            for (int i = 0; i < pixels.Length; i += 4)
            {
                double n = (((double)pixels[i] + pixels[i + 1] + pixels[i + 2]) / 3) / 255 * value;
                Color temp = ColorFromHSV(hue, saturation, n);
                pixels[i + 2] = temp.R; pixels[i + 1] = temp.G; pixels[i] = temp.B;
            }
            Marshal.Copy(pixels, 0, bmData.Scan0, size);
            bitmap.UnlockBits(bmData);
            return bitmap;
        }

        /// <summary>
        /// Loads an icon embedded as a WPF resource, e.g. "pack://application:,,,/Icon/LF.ico".
        /// </summary>
        public static Icon GetRawIcon(string uriPath)
        {
            using (var resource = System.Windows.Application.GetResourceStream(new Uri(uriPath)).Stream)
            {
                return new Icon(resource);
            }
        }

        public static Image GetRawImage(string uriPath)
        {
            using (var resource = System.Windows.Application.GetResourceStream(new Uri(uriPath)).Stream)
            {
                // The image keeps reading from its stream, so it gets an in-memory copy that is not disposed.
                var memory = new System.IO.MemoryStream();
                resource.CopyTo(memory);
                memory.Position = 0;
                return Image.FromStream(memory);
            }
        }
    }
}
