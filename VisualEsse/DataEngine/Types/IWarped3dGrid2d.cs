/*
 * Extends IGrid2d with a read-only Vector3d indexer taking i and j.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IWarped3dGrid2d : IGrid2d
    {
        Vector3d this[int i, int j] { get; }
    }
}
