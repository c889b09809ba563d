/*
 * Redeclares the inherited X and Y axes of INonUniformGrid2d with the type IUniformGrid1d.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IUniformGrid2d : INonUniformGrid2d, IWarpedGrid2d
    {
        IUniformGrid1d X { get; }
        IUniformGrid1d Y { get; }
    }
}
