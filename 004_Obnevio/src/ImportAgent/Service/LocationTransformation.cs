namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// Maps rectangles found on an image rotated clockwise by 90, 180 or 270 degrees back onto the
    /// image as it was before the rotation.
    /// </summary>
    public class LocationTransformation : ILocationTransform
    {
        private readonly int _width;
        private readonly int _height;
        private readonly int _angle;

        /// <summary>
        /// Width and height are those of the image before the rotation.
        /// </summary>
        public LocationTransformation(int width, int height, int angle)
        {
            _width = width;
            _height = height;
            _angle = ((angle % 360) + 360) % 360;
        }

        public IARectangle ReverseTransform(IARectangle rect)
        {
            switch (_angle)
            {
                case 90:
                    return new IARectangle(rect.Top, _height - rect.Right, rect.Bottom, _height - rect.Left);
                case 180:
                    return new IARectangle(_width - rect.Right, _height - rect.Bottom, _width - rect.Left, _height - rect.Top);
                case 270:
                    return new IARectangle(_width - rect.Bottom, rect.Left, _width - rect.Top, rect.Right);
                default:
                    return rect;
            }
        }
    }
}
