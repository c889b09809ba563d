/*
 * Extends IWarpedGrid2d with separate one-dimensional knot grids for the X and Y axes.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface INonUniformGrid2d : IWarpedGrid2d
    {
        INonUniformGrid1d X { get; }
        INonUniformGrid1d Y { get; }
    }
}
