/*
 * Extends IVector3dArray2d so that a single row can be fetched as Vector3d values.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IRowBasedVector3dArray2d : IVector3dArray2d
    {
        Vector3d[] GetRow(int row);
    }
}
