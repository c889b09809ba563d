using System;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// Layout of the indices of a primitive list
    /// </summary>
    public enum PrimitiveType
    {
        PointList,
        LineList,
        LineStrip,
        TriangleList,
        TriangleStrip,
        TriangleFan
    }
}
