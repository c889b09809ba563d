using System;

namespace VisualEsse.Visualization.VertexTypes
{
    /// <summary>
    /// Untransformed vertex with a position and a diffuse colour (ARGB).
    /// </summary>
    public struct PositionColor
    {
        public float X, Y, Z;
        public int color;

        public PositionColor(float x, float y, float z, int color)
        {
            X = x;
            Y = y;
            Z = z;
            this.color = color;
        }
    }

    /// <summary>
    /// Untransformed vertex with a position and one set of texture coordinates.
    /// </summary>
    public struct PositionTexture
    {
        public float X, Y, Z;
        public float Tu, Tv;
    }

    /// <summary>
    /// Untransformed vertex with a position, a normal and a diffuse colour (ARGB).
    /// </summary>
    public struct PositionNormalColor
    {
        public float X, Y, Z;
        public float Nx, Ny, Nz;
        public int color;
    }

    /// <summary>
    /// Screen-space vertex with a reciprocal of homogeneous W and a diffuse colour (ARGB).
    /// </summary>
    public struct TransformedPositionColor
    {
        public float X, Y, Z, Rhw;
        public int color;
    }

    /// <summary>
    /// Screen-space vertex with a reciprocal of homogeneous W and one set of texture coordinates.
    /// </summary>
    public struct TransformedPositionTexture
    {
        public float X, Y, Z, Rhw;
        public float Tu, Tv;
    }
}
