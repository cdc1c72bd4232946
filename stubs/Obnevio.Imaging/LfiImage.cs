// Stand-in for the converter, encoder and writeable bitmap of the imaging library (Obnevio.Imaging): pages are
// split with System.Drawing (libgdiplus under Mono) and written as JPEG, PNG, BMP or GIF by it. libgdiplus writes
// neither compressed nor multi-page nor 1-bit TIFF, so TIFF files are written here as uncompressed 24-bit RGB pages
// whatever TIFF codec is asked for.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: InternalsVisibleTo("Obnevio.DocumentServices")]
[assembly: InternalsVisibleTo("Obnevio.PdfServices")]

namespace Obnevio.Imaging
{
    /// <summary>
    /// The file format that holds the frames of an image.
    /// </summary>
    public enum LfiContainerFormat
    {
        Unknown,
        Tiff,
        Jpeg,
        Png,
        Bmp,
        Gif,
        Pdf,
        Raw,
        Pcx,
        Tga,
        LWF,
    }

    /// <summary>
    /// An image could not be read or written; HResult 0x88982F07 marks data that is no image of a known format.
    /// </summary>
    public class ObnevioImagingException : Exception
    {
        public ObnevioImagingException(string message, Exception innerException) : base(message, innerException)
        {
            HResult = unchecked((int)0x88982F07);
        }
    }

    /// <summary>
    /// Writes one page (frame) of an image file as a new file in a given format and compression.
    /// </summary>
    public class LfiImageConverter
    {
        /// <summary>
        /// The JPEG quality (1-100); 0 keeps the encoder's default.
        /// </summary>
        public int Quality { get; set; }

        public void ConvertFile(string sourcePath, int frame, string destinationPath, LfiContainerFormat format, LfiBitmapCodec codec)
        {
            using (Bitmap page = LfiImage.LoadFrame(File.ReadAllBytes(sourcePath), frame))
            {
                LfiImage.Save(new List<Bitmap> { page }, destinationPath, format, codec, Quality);
            }
        }
    }

    /// <summary>
    /// Writes decoded frames into one file of a container format, each frame keeping its codec.
    /// </summary>
    public class LfiBitmapEncoder
    {
        private readonly LfiContainerFormat _format;

        public LfiBitmapEncoder(LfiContainerFormat format)
        {
            _format = format;
        }

        public List<LfiBitmapFrame> Frames { get; set; } = new List<LfiBitmapFrame>();

        public void Save(string path)
        {
            List<Bitmap> pages = Frames.Select(f => LfiImage.LoadFrame(f.Source, f.Index)).ToList();
            try
            {
                LfiImage.Save(pages, path, _format, Frames.Count > 0 ? Frames[0].Codec : LfiBitmapCodec.Unknown, 0);
            }
            finally
            {
                pages.ForEach(p => p.Dispose());
            }
        }
    }

    /// <summary>
    /// A decoded image in memory; constructing it fails when the stream holds no image.
    /// </summary>
    public class LfiWriteableBitmap : IDisposable
    {
        private readonly Image _image;

        public LfiWriteableBitmap(Stream stream)
        {
            _image = LfiImage.Open(stream);
        }

        public int PixelWidth
        {
            get { return _image.Width; }
        }

        public int PixelHeight
        {
            get { return _image.Height; }
        }

        public void Dispose()
        {
            _image.Dispose();
        }
    }

    /// <summary>
    /// Reading and writing frames with System.Drawing.
    /// </summary>
    internal static class LfiImage
    {
        /// <summary>
        /// Decodes an image; data that System.Drawing cannot read raises ObnevioImagingException.
        /// </summary>
        internal static Image Open(Stream stream)
        {
            try
            {
                return Image.FromStream(stream);
            }
            catch (Exception e) when (e is ArgumentException || e is OutOfMemoryException || e is ExternalException)
            {
                throw new ObnevioImagingException("The image format is unknown or the image is damaged: " + e.Message, e);
            }
        }

        internal static LfiContainerFormat GetContainer(Image image)
        {
            ImageFormat raw = image.RawFormat;
            return raw.Equals(ImageFormat.Tiff) ? LfiContainerFormat.Tiff : raw.Equals(ImageFormat.Jpeg) ? LfiContainerFormat.Jpeg
                : raw.Equals(ImageFormat.Png) ? LfiContainerFormat.Png : raw.Equals(ImageFormat.Bmp) || raw.Equals(ImageFormat.MemoryBmp) ? LfiContainerFormat.Bmp
                : raw.Equals(ImageFormat.Gif) ? LfiContainerFormat.Gif : LfiContainerFormat.Unknown;
        }

        /// <summary>
        /// One frame of an image file as a bitmap of its own.
        /// </summary>
        internal static Bitmap LoadFrame(byte[] data, int frame)
        {
            using (Image image = Open(new MemoryStream(data)))
            {
                image.SelectActiveFrame(new FrameDimension(image.FrameDimensionsList[0]), frame);
                Bitmap page = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                if (image.HorizontalResolution > 0 && image.VerticalResolution > 0)
                {
                    page.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                }
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                return page;
            }
        }

        /// <summary>
        /// Writes the pages into one file; only TIFF holds more than one (the other formats keep the first).
        /// </summary>
        internal static void Save(List<Bitmap> pages, string path, LfiContainerFormat format, LfiBitmapCodec codec, int quality)
        {
            if (format == LfiContainerFormat.Jpeg || (format != LfiContainerFormat.Tiff && codec == LfiBitmapCodec.JPEG_LOSSY))
            {
                EncoderParameters jpeg = new EncoderParameters(1);
                jpeg.Param[0] = new EncoderParameter(Encoder.Quality, (long)(quality > 0 ? quality : 75));
                pages[0].Save(path, Codec(ImageFormat.Jpeg), jpeg);
                return;
            }
            if (format == LfiContainerFormat.Png || format == LfiContainerFormat.Bmp || format == LfiContainerFormat.Gif)
            {
                pages[0].Save(path, format == LfiContainerFormat.Png ? ImageFormat.Png : format == LfiContainerFormat.Bmp ? ImageFormat.Bmp : ImageFormat.Gif);
                return;
            }
            SaveTiffPages(pages, path);
        }

        /// <summary>
        /// Writes an uncompressed 24-bit RGB TIFF with a page (IFD, one strip) for each bitmap.
        /// </summary>
        private static void SaveTiffPages(List<Bitmap> pages, string path)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(new byte[] { 0x49, 0x49, 42, 0 });
                w.Write(8);
                for (int n = 0; n < pages.Count; n++)
                {
                    Bitmap page = pages[n];
                    int strip = page.Width * page.Height * 3;
                    long ifd = w.BaseStream.Position, bits = ifd + 2 + 10 * 12 + 4, data = bits + 6;
                    ushort[][] tags = { new ushort[] { 256, 4 }, new ushort[] { 257, 4 }, new ushort[] { 258, 3, 3 }, new ushort[] { 259, 3 }, new ushort[] { 262, 3 },
                        new ushort[] { 273, 4 }, new ushort[] { 277, 3 }, new ushort[] { 278, 4 }, new ushort[] { 279, 4 }, new ushort[] { 284, 3 } };
                    long[] values = { page.Width, page.Height, bits, 1, 2, data, 3, page.Height, strip, 1 };
                    w.Write((ushort)tags.Length);
                    for (int t = 0; t < tags.Length; t++)
                    {
                        w.Write(tags[t][0]);
                        w.Write(tags[t][1]);
                        w.Write(tags[t].Length > 2 ? tags[t][2] : 1);
                        if (tags[t][1] == 3 && tags[t].Length == 2)
                        {
                            w.Write((ushort)values[t]);
                            w.Write((ushort)0);
                        }
                        else
                        {
                            w.Write((int)values[t]);
                        }
                    }
                    w.Write(n + 1 < pages.Count ? (int)(data + strip) : 0);
                    w.Write(new ushort[] { 8, 8, 8 }.SelectMany(BitConverter.GetBytes).ToArray());
                    BitmapData source = page.LockBits(new Rectangle(0, 0, page.Width, page.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    byte[] row = new byte[page.Width * 3];
                    for (int y = 0; y < page.Height; y++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(source.Scan0 + y * source.Stride, row, 0, row.Length);
                        for (int x = 0; x < row.Length; x += 3)
                        {
                            byte b = row[x];
                            row[x] = row[x + 2];
                            row[x + 2] = b;
                        }
                        w.Write(row);
                    }
                    page.UnlockBits(source);
                }
            }
        }

        private static ImageCodecInfo Codec(ImageFormat format)
        {
            return ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == format.Guid);
        }
    }
}
