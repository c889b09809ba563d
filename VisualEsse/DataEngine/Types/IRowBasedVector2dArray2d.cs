/*
 * Extends IVector2dArray2d so that a single row can be fetched as Vector2d values.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IRowBasedVector2dArray2d : IVector2dArray2d
    {
        Vector2d[] GetRow(int row);
    }
}
