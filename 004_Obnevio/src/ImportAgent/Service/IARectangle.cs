namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// A word's rectangle on a page image, by its edges in pixels.
    /// </summary>
    public class IARectangle
    {
        public IARectangle(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
    }
}
