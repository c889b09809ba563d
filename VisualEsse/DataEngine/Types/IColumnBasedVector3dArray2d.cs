/*
 * Extends IVector3dArray2d so that a single column can be fetched as Vector3d values.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IColumnBasedVector3dArray2d : IVector3dArray2d
    {
        Vector3d[] GetColumn(int column);
    }
}
