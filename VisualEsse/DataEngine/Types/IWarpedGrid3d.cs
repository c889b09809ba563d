/*
 * Extends IGrid3d with a read-only Vector3d indexer taking i, j and k.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IWarpedGrid3d : IGrid3d
    {
        Vector3d this[int i, int j, int k] { get; }
    }
}
