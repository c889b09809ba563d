/*
 * Extends IArray3d with a read-write Vector3d indexer taking i, j and k.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IVector3dArray3d : IArray3d
    {
        Vector3d this[int i, int j, int k] { get; set; }
    }
}
