/*
 * Vector field on a geographic grid; GeoGrid casts the base grid back to GeoUniformGrid2d.
 */
namespace VisualEsse.DataEngine.Types
{	
	public class GeoUniformVector2dField2d : UniformVector2dField2d
	{
		public GeoUniformVector2dField2d(GeoUniformGrid2d grid, IVector2dArray2d data) : base(grid, data)
		{
		}
		
		public GeoUniformGrid2d GeoGrid
		{
			get { return (GeoUniformGrid2d)grid; }
		}
	}
}
