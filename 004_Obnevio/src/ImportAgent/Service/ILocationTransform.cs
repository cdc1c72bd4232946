using Obnevio.DistributedProcessing.Common;

namespace Obnevio.ImportAgent.Service
{
    /// <summary>
    /// An interface providing methods for transforming a rectangle from one coordinate system to another.
    /// </summary>
    public interface ILocationTransform
    {
        /// <summary>
        /// Applies the reverse transformation to the rectangle.
        /// </summary>
        /// <param name="rect">The rectangle to transform.</param>
        /// <returns>The transformed rectangle.</returns>
        IARectangle ReverseTransform(IARectangle rect);
    }
}
