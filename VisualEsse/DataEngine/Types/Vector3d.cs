/*
 * A plain three-component double vector with public fields.
 */
namespace VisualEsse.DataEngine.Types
{
	public struct Vector3d
	{
		public double x, y, z;
	}
}
