/*
 * Extends IVector3dArray3d with a Data property typed as a three-dimensional Vector3d array.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IDirectAccessVector3dArray3d : IVector3dArray3d
    {
        Vector3d[,,] Data { get; }
    }
}
