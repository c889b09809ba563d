/*
 * Extends IGrid2d with a read-only Vector2d indexer taking i and j.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IWarpedGrid2d : IGrid2d
    {
        Vector2d this[int i, int j] { get; }
    }
}
