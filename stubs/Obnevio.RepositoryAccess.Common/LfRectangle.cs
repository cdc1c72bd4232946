// Stand-in for Obnevio.RepositoryAccess.Common (the repository client's value types): the rectangle of a word on a page image.
namespace Obnevio.RepositoryAccess.Common
{
    /// <summary>
    /// A word location on a page image, in pixels.
    /// </summary>
    public struct LfRectangle
    {
        public LfRectangle(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public int Left { get; }
        public int Top { get; }
        public int Width { get; }
        public int Height { get; }
    }
}
