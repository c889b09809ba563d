/*
 * Extends IVector2dArray2d so that a single column can be fetched as Vector2d values.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IColumnBasedVector2dArray2d : IVector2dArray2d
    {
        Vector2d[] GetColumn(int column);
    }
}
