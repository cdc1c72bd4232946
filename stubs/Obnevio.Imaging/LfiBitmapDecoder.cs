// Stand-in for the decoder of the imaging library (Obnevio.Imaging): the frames of an image are
// read with System.Drawing (libgdiplus under Mono).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Obnevio.Imaging
{
    /// <summary>
    /// The compression of a frame.
    /// </summary>
    public enum LfiBitmapCodec
    {
        Unknown,
        None,
        CCITT3,
        CCITT4,
        LZW,
        JPEG_LOSSY,
        RLE,
        PACKBITS,
    }

    /// <summary>
    /// The pixel layout of a frame.
    /// </summary>
    public struct LfiPixelFormat
    {
        public LfiPixelFormat(int bitsPerPixel)
        {
            BitsPerPixel = bitsPerPixel;
        }

        public int BitsPerPixel { get; }
    }

    /// <summary>
    /// One page of a decoded image.
    /// </summary>
    public class LfiBitmapFrame
    {
        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }
        public LfiPixelFormat Format { get; internal set; }
        public LfiBitmapCodec Codec { get; internal set; }

        /// <summary>
        /// The colour table of an indexed frame, or null.
        /// </summary>
        public BitmapPalette Palette
        {
            get { return Colors.Length == 0 ? null : new BitmapPalette(Colors.Select(c => System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B)).ToList()); }
        }

        internal System.Drawing.Color[] Colors { get; set; }
        internal byte[] Source { get; set; }
        internal int Index { get; set; }
    }

    /// <summary>
    /// Decodes every page (frame) of an image stream.
    /// </summary>
    public class LfiBitmapDecoder
    {
        private const int TiffCompressionTag = 0x103;

        public LfiBitmapDecoder(Stream stream, BitmapCreateOptions createOptions)
        {
            List<LfiBitmapFrame> frames = new List<LfiBitmapFrame>();
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            using (Image image = LfiImage.Open(data))
            {
                ContainerFormat = LfiImage.GetContainer(image);
                byte[] bytes = data.ToArray();
                FrameDimension pages = new FrameDimension(image.FrameDimensionsList[0]);
                int count = image.GetFrameCount(pages);
                for (int i = 0; i < count; i++)
                {
                    image.SelectActiveFrame(pages, i);
                    frames.Add(new LfiBitmapFrame
                    {
                        PixelWidth = image.Width,
                        PixelHeight = image.Height,
                        Format = new LfiPixelFormat(Image.GetPixelFormatSize(image.PixelFormat)),
                        Codec = GetCodec(image),
                        Colors = image.Palette.Entries,
                        Source = bytes,
                        Index = i,
                    });
                }
            }
            Frames = new ReadOnlyCollection<LfiBitmapFrame>(frames);
        }

        public ReadOnlyCollection<LfiBitmapFrame> Frames { get; }

        public LfiContainerFormat ContainerFormat { get; }

        private static LfiBitmapCodec GetCodec(Image image)
        {
            if (image.RawFormat.Equals(ImageFormat.Jpeg))
                return LfiBitmapCodec.JPEG_LOSSY;
            if (image.RawFormat.Equals(ImageFormat.Gif))
                return LfiBitmapCodec.LZW;
            if (image.RawFormat.Equals(ImageFormat.Bmp))
                return LfiBitmapCodec.None;
            if (!image.RawFormat.Equals(ImageFormat.Tiff) || System.Array.IndexOf(image.PropertyIdList, TiffCompressionTag) < 0)
                return LfiBitmapCodec.Unknown;
            switch (System.BitConverter.ToUInt16(image.GetPropertyItem(TiffCompressionTag).Value, 0))
            {
                case 1: return LfiBitmapCodec.None;
                case 2: return LfiBitmapCodec.RLE;
                case 3: return LfiBitmapCodec.CCITT3;
                case 4: return LfiBitmapCodec.CCITT4;
                case 5: return LfiBitmapCodec.LZW;
                case 7: return LfiBitmapCodec.JPEG_LOSSY;
                case 32773: return LfiBitmapCodec.PACKBITS;
                default: return LfiBitmapCodec.Unknown;
            }
        }
    }
}
