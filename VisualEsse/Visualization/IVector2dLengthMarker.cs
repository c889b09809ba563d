using System;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// A marker that shows a 2d vector at a point, coloured by the vector's length
    /// </summary>
    public interface IVector2dLengthMarker
    {
        IPalette Palette { get; set; }

        double Width { get; }

        double Height { get; }

        /// <summary>
        /// Sets the lengths that map to the ends of the palette
        /// </summary>
        void SetLengthRange(Range range);

        /// <summary>
        /// Adds the marker of the vector v at the point (x, y)
        /// </summary>
        void Render(double x, double y, Vector2d v);
    }
}
