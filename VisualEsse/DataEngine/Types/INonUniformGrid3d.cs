/*
 * Extends IWarpedGrid3d with separate one-dimensional knot grids for the X, Y and Z axes.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface INonUniformGrid3d : IWarpedGrid3d
    {
        INonUniformGrid1d X { get; }
        INonUniformGrid1d Y { get; }
        INonUniformGrid1d Z { get; }
    }
}
