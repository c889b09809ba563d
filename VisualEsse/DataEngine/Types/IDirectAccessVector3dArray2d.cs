/*
 * Extends IVector3dArray2d with a Data property typed as a two-dimensional Vector3d array.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IDirectAccessVector3dArray2d : IVector3dArray2d
    {
        Vector3d[,] Data { get; }
    }
}
