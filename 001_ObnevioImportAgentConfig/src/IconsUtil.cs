/*
 * Supplies System.Drawing icons and images for the Windows Forms windows: shell icons looked up by
 * file extension, icons made by drawing a small overlay onto a resized base image, tinted copies
 * of images, and icons or images read from WPF pack resources. Extension lookups try SHGetFileInfo
 * first, then ExtractIconEx, and end on the NoIcon resource loaded through GetRawIcon. Every path
 * that receives a native icon handle clones the managed Icon and then destroys the handle with
 * DestroyIcon, so returned icons never depend on handles this class frees. The HSV helpers serve
 * only DrawIconColor, and InnerDrawOverlayIcon serves only GetOverlayIcon.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace Obnevio.ImportAgent.Config
{
    public static class IconsUtil
    {
        /// <summary>
        /// Edge lengths in pixels of the square bitmap that InnerDrawOverlayIcon scales the base
        /// image to; the overlay itself is never scaled.
        /// </summary>
        public const int SMALL_ICON_SIZE = 16;
        public const int LARGE_ICON_SIZE = 32;

        /// <summary>
        /// Pack URIs of resources in ImportAgentLibrary; GetRawIcon and GetRawImage resolve them
        /// through GetPackResourceStream, which relies on the ",,,/" and ";component/" parts
        /// written here.
        /// </summary>
        public const string DeleteIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/Delete.ico";
        public const string DeleteFieldIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/DeleteField.ico";
        public const string EditIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/Edit.ico";
        public const string FolderIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/Folder.ico";
        public const string FolderMaskIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/FolderMask.ico";
        public const string LFIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/LF.ico";
        public const string NewIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/New.ico";
        public const string NoIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/NoIcon.ico";
        public const string OpenFolderIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/OpenFolder.ico";
        public const string OpenFolderMaskIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/OpenFolderMask.ico";
        public const string PauseIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/Pause.ico";
        public const string PlayIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/Play.ico";
        public const string RecordFolderIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/RecordFolder.ico";
        public const string RecordFolderMaskIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/RecordFolderMask.ico";
        public const string RecordFolderOpenIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/RecordFolderOpen.ico";
        public const string RecordFolderOpenMaskIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/RecordFolderOpenMask.ico";
        public const string RecordSeriesIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/RecordSeries.ico";
        public const string RecordSeriesMaskIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/RecordSeriesMask.ico";
        public const string RecordSeriesOpenIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/RecordSeriesOpen.ico";
        public const string RecordSeriesOpenMaskIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/RecordSeriesOpenMask.ico";
        public const string RepositoryIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/Repository.ico";
        public const string StopIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/Stop.ico";
        public const string CalImageFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/cal.gif";
        public const string ShortcutImageFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/Shortcut.bmp";
        public const string WARepositoryIconFile = "pack://application:,,,/ImportAgentLibrary;component/Resources/WARepository.ico";

        /// <summary>
        /// Fills the given arrays with up to nIcons large and small icon handles taken from
        /// lpszFile and returns how many it extracted; each non-zero handle must later be released
        /// with DestroyIcon.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        private static extern int ExtractIconEx([MarshalAs(UnmanagedType.LPTStr)] string lpszFile, int nIconIndex, IntPtr[] phIconLarge, IntPtr[] phIconSmall, int nIcons);
        /// <summary>
        /// Releases a native icon handle; it is called on handles from ExtractIconEx, SHGetFileInfo
        /// and Bitmap.GetHicon once a managed clone exists.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int DestroyIcon(IntPtr hIcon);
        /// <summary>
        /// With SHGFI.UseFileAttributes the shell answers from the name's extension and
        /// dwFileAttributes alone, so no file of that name has to exist.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(String pszPath, uint dwFileAttributes, out SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Returns a new bitmap holding the original scaled to 16 or 32 pixels square, with the
        /// overlay written over its bottom-left or bottom-right corner. Example: a large base with
        /// a 16x16 overlay on the right starts at (16, 16) and covers the lower-right quarter. The
        /// caller owns and disposes the result.
        /// </summary>
        private static Bitmap InnerDrawOverlayIcon(Image original, Image overlay, bool isLarge, bool overlayLeft)
        {
            var finalIcon = new Bitmap(original, isLarge ? new System.Drawing.Size(LARGE_ICON_SIZE, LARGE_ICON_SIZE) : new System.Drawing.Size(SMALL_ICON_SIZE, SMALL_ICON_SIZE));
            var overlayIcon = new Bitmap(overlay);

            // Work out the start position of the overlay.
            var p = new System.Drawing.Point();
            if (overlayLeft)
            {
                p.X = 0;
                // Math.Max holds the start at 0 when the overlay is as tall as the base, instead
                // of going negative.
                p.Y = Math.Max(0, finalIcon.Height - overlayIcon.Height);
            }
            else
            {
                p.X = Math.Max(0, finalIcon.Width - overlayIcon.Width);
                p.Y = Math.Max(0, finalIcon.Height - overlayIcon.Height);
            }

            // Loop through the pixels in the overlay
            for (var y = 0; y < overlayIcon.Height; y++)
            {
                for (var x = 0; x < overlayIcon.Width; x++)
                {
                    // On the left the overlay pixel replaces the base pixel as it is, alpha
                    // included, so transparent overlay pixels also clear the base there.
                    if (overlayLeft)
                    {
                        finalIcon.SetPixel(p.X + x, p.Y + y, overlayIcon.GetPixel(x, y));
                    }
                    else
                    {
                        // If the pixel is White, then check the original icon pixel at the same position.
                        // If that pixel is blank, then do not overlay. This gives a transparency effect.
                        // Else if the pixel is not White then show the overlay.
                        var hInPixel = finalIcon.GetPixel(p.X + x, p.Y + y);
                        var overlayPixel = overlayIcon.GetPixel(x, y);
                        int r;
                        int g;
                        int b;
                        int a;
                        // The white test ignores alpha; on a match the base pixel's ARGB is
                        // written back unchanged, otherwise the overlay colour with its own alpha
                        // is used.
                        if ((overlayPixel.R == 255) && (overlayPixel.G == 255) && (overlayPixel.B == 255))
                        {
                            r = hInPixel.R;
                            g = hInPixel.G;
                            b = hInPixel.B;
                            a = hInPixel.A;
                        }
                        else
                        {
                            r = overlayPixel.R;
                            g = overlayPixel.G;
                            b = overlayPixel.B;
                            a = overlayPixel.A;
                        }
                        finalIcon.SetPixel(p.X + x, p.Y + y, Color.FromArgb(a, r, g, b));
                    }
                }
            }
            
            return finalIcon;
        }

        /// <summary>
        /// Reads icon 0 from the given string as a file name through ExtractIconEx; it returns a
        /// clone of the requested size, or null when nothing was extracted.
        /// </summary>
        private static Icon IconFromExtension(string extension, bool isLarge)
        {
            var result = 0;
            var res = new[] { IntPtr.Zero };
            var sml = new[] { IntPtr.Zero };
            try
            {
                // Swapping the two arrays between the calls puts the requested size into res for
                // either isLarge, so only res[0] needs checking below.
                if (isLarge)
                {
                    result = ExtractIconEx(extension, 0, res, sml, 1);
                }
                else
                {
                    result = ExtractIconEx(extension, 0, sml, res, 1);
                }
                if (result > 0 && res[0] != IntPtr.Zero)
                {
                    // The clone is needed because the finally block destroys the native handle
                    // this Icon was built on.
                    return (Icon)Icon.FromHandle(res[0]).Clone();
                }
                return null;
            }
            finally
            {
                // Free the handles
                foreach (var t in res)
                {
                    if (t != IntPtr.Zero)
                    {
                        DestroyIcon(t);
                    }
                }
                foreach (var t in sml)
                {
                    if (t != IntPtr.Zero)
                    {
                        DestroyIcon(t);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the shell for the icon registered for the extension, passing Temporary as the file
        /// attribute. Unlike IconFromExtension it never returns null: the Icon is built from
        /// whatever hIcon the call left, and any exception goes to GetIconByFileExtension, which
        /// then tries ExtractIconEx.
        /// </summary>
        private static Icon IconFromExtensionShell(string extension, bool isLarge)
        {
            var shinfo = new SHFILEINFO(true);
            var size = Marshal.SizeOf(shinfo);
            var flags = SHGFI.Icon | SHGFI.UseFileAttributes;
            if (!isLarge)
            {
                // SHGFI.LargeIcon is zero, so leaving SmallIcon unset selects the large icon.
                flags |= SHGFI.SmallIcon;
            }
            SHGetFileInfo(extension, (uint)FileAttributes.Temporary, out shinfo, (uint)size, (uint)flags); 

            try
            {
                return (Icon)Icon.FromHandle(shinfo.hIcon).Clone();
            }
            finally
            {
                // The zero check skips DestroyIcon when the shell gave back no handle; otherwise
                // the handle is freed even if cloning failed.
                if (shinfo.hIcon != IntPtr.Zero)
                {
                    DestroyIcon(shinfo.hIcon);
                }
            }
        }

        /// <summary>
        /// Converts from RGB to HSV
        /// </summary>
        /// <param name="color">Color</param>
        /// <param name="hue">Range 0-360</param>
        /// <param name="saturation">Range 0-1</param>
        /// <param name="value">Range 0-1</param>
        private static void ColorToHSV(Color color, out double hue, out double saturation, out double value)
        {
            // Example: RGB (200, 100, 50) gives max 200 and min 50, so saturation is 1 - 50/200 =
            // 0.75 and value is 200/255, about 0.78; the hue comes from Color.GetHue.
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            hue = color.GetHue();
            // Black (max 0) gets saturation 0 rather than a division by zero.
            saturation = (max == 0) ? 0 : 1d - (1d * min / max);
            value = max / 255d;
        }

        /// <summary>
        /// Converts from HSV to RGB
        /// </summary>
        /// <param name="hue">Range 0-360</param>
        /// <param name="saturation">Range 0-1</param>
        /// <param name="value">Range 0-1</param>
        private static Color ColorFromHSV(double hue, double saturation, double value)
        {
            // hi picks the 60-degree sector and f the fraction within it, and % 6 folds a hue of
            // exactly 360 back to sector 0. Example: hue 120, saturation 1, value 0.5 gives hi 2
            // and f 0, so v = 128 (127.5 rounds to even) and p = t = 0, giving ARGB (255, 0, 128,
            // 0).
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            value = value * 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - f * saturation));
            int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

            // Alpha is always 255 here, but DrawIconColor writes back only three channels, so each
            // source pixel keeps its own alpha.
            if (hi == 0)
                return Color.FromArgb(255, v, t, p);
            else if (hi == 1)
                return Color.FromArgb(255, q, v, p);
            else if (hi == 2)
                return Color.FromArgb(255, p, v, t);
            else if (hi == 3)
                return Color.FromArgb(255, p, q, v);
            else if (hi == 4)
                return Color.FromArgb(255, t, p, v);
            else
                return Color.FromArgb(255, v, p, q);
        }

        /// <summary>
        /// Accepts the extension with or without its leading dot ("txt" becomes ".txt"). It tries
        /// the shell lookup first and then ExtractIconEx on the same string. A null or empty
        /// extension, both lookups throwing, or ExtractIconEx returning null all end with the
        /// NoIcon resource.
        /// </summary>
        public static Icon GetIconByFileExtension(string extension, bool isLarge)
        {
            // Get the icon of this file extension
            if (!string.IsNullOrEmpty(extension))
            {
                if (extension[0] != '.')
                {
                    extension = "." + extension;
                }

                try
                {
                    return IconFromExtensionShell(extension, isLarge);
                }
                catch 
                {
                    // Fall back to extracting the icon directly
                    try
                    {
                        // Errors here are swallowed so that the NoIcon fallback below still runs.
                        var icon = IconFromExtension(extension, isLarge);
                        if (icon != null)
                        {
                            return icon;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return GetRawIcon(NoIconFile);
        }
        /// <summary>
        /// Same as the overload below, with the overlay in the bottom-left corner.
        /// </summary>
        public static Icon GetOverlayIcon(System.Drawing.Image originalIcon, System.Drawing.Image overlay, bool isLarge)
        {
            return GetOverlayIcon(originalIcon, overlay, isLarge, true);
        }
        /// <summary>
        /// isLeft chooses either bottom-left placement with a verbatim copy, or bottom-right
        /// placement where white overlay pixels let the base show through. The intermediate bitmap
        /// is disposed here, and the caller owns only the returned Icon.
        /// </summary>
        public static Icon GetOverlayIcon(System.Drawing.Image originalIcon, System.Drawing.Image overlay, bool isLarge, bool isLeft)
        {
            using (var bitmap = InnerDrawOverlayIcon(originalIcon, overlay, isLarge, isLeft))
            {
                // GetHicon creates a native handle, which is freed in finally once the Icon has
                // been cloned from it.
                var hIcon = bitmap.GetHicon();
                try
                {
                    return (Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
                }
                finally
                {
                    DestroyIcon(hIcon);
                }
            }
        }

        /// <summary>
        /// Draws an image of any size with a certain color tint
        /// </summary>
        public static Bitmap DrawIconColor(Image image, Color color)
        {
            // Load image in a bitmap
            Bitmap bitmap = new Bitmap(image);

            // Load rgb values into a byte array
            BitmapData bmData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            IntPtr scan0 = bmData.Scan0;
            // Stride times height covers every row. In 32bpp ARGB memory, pixels[i] is blue and
            // pixels[i + 2] is red; the brightness average below does not depend on which is
            // which, and temp.R is stored at i + 2, the red byte.
            int size = Math.Abs(bmData.Stride) * bitmap.Height;
            byte[] pixels = new byte[size];
            Marshal.Copy(scan0, pixels, 0, size);

            // Get the HSV values of the target color
            double hue, saturation, value;
            // The target colour's hue and saturation are used as they are; its value only scales
            // each pixel's brightness.
            ColorToHSV(color, out hue, out saturation, out value);
            
            // Modify the colors
            for (int i = 0; i < pixels.Length; i += 4)
            {
                byte b = pixels[i + 2], g = pixels[i + 1], r = pixels[i];
                // n is the mean of the pixel's three channels over 255, times the target value.
                // Example: with target value 1, a pixel of (128, 128, 128) gives n of about 0.5,
                // so it becomes the target hue at half brightness; white becomes the full target
                // colour and black stays black. The alpha byte at i + 3 is never touched.
                double n = (((double)b + g + r) / 3) / 255 * value;
                Color temp = ColorFromHSV(hue, saturation, n);
                pixels[i + 2] = temp.R; pixels[i + 1] = temp.G; pixels[i] = temp.B;
            }

            // Write back
            Marshal.Copy(pixels, 0, scan0, size);
            // The edited bytes are copied back before UnlockBits so that they land in the bitmap;
            // the caller owns the returned bitmap.
            bitmap.UnlockBits(bmData);

            return bitmap;
        }

        /// <summary>
        /// The way to load icons in Windows Presentation Foundation.
        /// </summary>
        /// <param name="uriPath">The constant parameters, such as LFIconFile and PauseIconFile located in IconsUtil.cs </param>
        public static System.Drawing.Icon GetRawIcon(string uriPath)
        {
            // The stream is an in-memory copy, disposed once the Icon constructor has read it.
            using (System.IO.Stream resource = GetPackResourceStream(uriPath))
            {
                return new Icon(resource);
            }
        }

        public static System.Drawing.Image GetRawImage(string uriPath)
        {
            using (System.IO.Stream resource = GetPackResourceStream(uriPath))
            {
                // The image keeps reading from its stream, so it gets an in-memory copy that is not disposed.
                var memory = new MemoryStream();
                resource.CopyTo(memory);
                memory.Position = 0;
                return Image.FromStream(memory);
            }
        }

        /// <summary>
        /// Reads "pack://application:,,,/Assembly;component/Path" from the assembly's WPF resources
        /// (Assembly.g.resources, key "path" in lower case) without a WPF Application, so the
        /// Windows Forms windows also get their icons where WPF is missing (Mono).
        /// </summary>
        private static System.IO.Stream GetPackResourceStream(string uriPath)
        {
            // Example: for DeleteIconFile, part is
            // "ImportAgentLibrary;component/Resources/Delete.ico", the assembly name is
            // "ImportAgentLibrary", and sep + 11 skips the 11 characters of ";component/" to leave
            // the key "resources/delete.ico".
            string part = uriPath.Substring(uriPath.IndexOf(",,,/") + 4);
            int sep = part.IndexOf(";component/");
            string assemblyName = part.Substring(0, sep);
            using (System.Resources.ResourceSet set = new System.Resources.ResourceSet(System.Reflection.Assembly.Load(assemblyName).GetManifestResourceStream(assemblyName + ".g.resources")))
            {
                // The using block disposes the ResourceSet, so the resource data is copied into a
                // stream that the caller owns and disposes.
                System.IO.MemoryStream copy = new System.IO.MemoryStream();
                ((System.IO.Stream)set.GetObject(part.Substring(sep + 11).ToLowerInvariant())).CopyTo(copy);
                copy.Position = 0;
                return copy;
            }
        }

        /// <summary>
        /// Managed layout of the shell's SHFILEINFO with fixed-length inline strings, so that
        /// Marshal.SizeOf matches the native size passed as cbFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;

            /// <summary>
            /// The bool argument is ignored; it only gives the struct an explicit constructor that
            /// sets every field before the out call.
            /// </summary>
            public SHFILEINFO(bool b)
            {
                hIcon = IntPtr.Zero; iIcon = 0; dwAttributes = 0; szDisplayName = ""; szTypeName = "";
            }
        };

        /// <summary>
        /// Win32 file attribute bits for dwFileAttributes; with UseFileAttributes the shell treats
        /// them as the attributes of the named file instead of reading a file.
        /// </summary>
        [Flags]
        private enum FileAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Virtual = 0x00010000,
        }

        /// <summary>
        /// Bits for SHGetFileInfo's uFlags, combined with | as in IconFromExtensionShell.
        /// </summary>
        [Flags]
        private enum SHGFI : uint
        {
            Icon = 0x000000100,     // get icon
            DisplayName = 0x000000200,     // get display name
            TypeName = 0x000000400,     // get type name
            Attributes = 0x000000800,     // get attributes
            IconLocation = 0x000001000,     // get icon location
            ExeType = 0x000002000,     // return exe type
            SysIconIndex = 0x000004000,     // get system icon index
            LinkOverlay = 0x000008000,     // put a link overlay on icon
            Selected = 0x000010000,     // show icon in selected state
            Attr_Specified = 0x000020000,     // get only specified attributes
            LargeIcon = 0x000000000,     // get large icon
            SmallIcon = 0x000000001,     // get small icon
            OpenIcon = 0x000000002,     // get open icon
            ShellIconSize = 0x000000004,     // get shell size icon
            PIDL = 0x000000008,     // pszPath is a pidl
            UseFileAttributes = 0x000000010,     // use passed dwFileAttribute
            AddOverlays = 0x000000020,     // apply the appropriate overlays
            OverlayIndex = 0x000000040,     // Get the index of the overlay
        }
    }
}
