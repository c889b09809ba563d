/*
 * Redeclares the inherited X, Y and Z axes of INonUniformGrid3d with the type IUniformGrid1d.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IUniformGrid3d : INonUniformGrid3d, IWarpedGrid3d
    {
        IUniformGrid1d X { get; }
        IUniformGrid1d Y { get; }
        IUniformGrid1d Z { get; }
    }
}
