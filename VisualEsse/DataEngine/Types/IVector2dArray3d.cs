/*
 * Extends IArray3d with a read-write Vector2d indexer taking i, j and k.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IVector2dArray3d : IArray3d
    {
        Vector2d this[int i, int j, int k] { get; set; }
    }
}
