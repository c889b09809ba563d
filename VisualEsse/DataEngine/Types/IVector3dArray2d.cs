/*
 * Declares Width, Height and a read-write Vector3d indexer taking i and j, with no base interface.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IVector3dArray2d
    {
        int Width { get; }
        int Height { get; }

        Vector3d this[int i, int j] { get; set; }
    }
}
