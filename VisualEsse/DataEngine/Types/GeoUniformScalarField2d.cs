/*
 * Scalar field on a geographic uniform grid that can copy out the cells covering a
 * latitude-longitude rectangle. SelectData turns the rectangle's corners into grid indices and
 * builds a smaller grid with the same steps, starting at the lower corner's knot. It then copies
 * the matching values into a new array.
 */
using System;

namespace VisualEsse.DataEngine.Types
{
	public class GeoUniformScalarField2d : UniformScalarField2d
	{
		public GeoUniformScalarField2d(GeoUniformGrid2d geoGrid, IScalarArray2d data) : base(geoGrid, data)
		{
		}
		
		public GeoUniformGrid2d GeoGrid
		{
			get { return (GeoUniformGrid2d)grid; }
		}
		
		public GeoUniformScalarField2d SelectData(GeoRect selection)
		{
			GeoUniformGrid2d oldGrid = base.grid as GeoUniformGrid2d;
			
			float latDistance;
			float lonDistance;
			// Start indices round down and end indices round up, so the copy covers the whole
			// rectangle. For example, a step of 2.5 with distances 7 and 12 gives columns 2 to 5.
			GeoPoint.CircleDistance(oldGrid.FirstPoint, selection.LowerLeft, out latDistance, out lonDistance);
			
			int lonIndex = (int) Math.Floor(lonDistance / oldGrid.LongStep);
			int latIndex = (int) Math.Floor(latDistance / oldGrid.LatStep);
			
			GeoPoint.CircleDistance(oldGrid.FirstPoint, selection.UpperRight, out latDistance, out lonDistance);
			
			int lonEnd = (int) Math.Ceiling(lonDistance / oldGrid.LongStep);
			int latEnd = (int) Math.Ceiling(latDistance / oldGrid.LatStep);
			
			// The end indices are inclusive, clamped to the last column or row.
			if (lonEnd >= oldGrid.Width) lonEnd = oldGrid.Width -1;
			if (latEnd >= oldGrid.Height) latEnd = oldGrid.Height -1;
			
			UniformGrid1d lons = new UniformGrid1d(lonEnd - lonIndex + 1, oldGrid.Longitudes.Knots[lonIndex], oldGrid.LongStep);
			UniformGrid1d lats = new UniformGrid1d(latEnd - latIndex + 1, oldGrid.Latitudes.Knots[latIndex], oldGrid.LatStep);
			
			GeoUniformGrid2d grid = new GeoUniformGrid2d(lons, lats);
			
			ScalarArray2d data = new ScalarArray2d(lons.Length, lats.Length);
			double[,] direct = data.Data;
			
			int ii = 0;
			int ji;
			
			for (int i = lonIndex; i <= lonEnd; i ++)
			{
				ji = 0;
				for (int j = latIndex; j <= latEnd; j ++)
				{
					direct[ii, ji] = base.data[i,j];
					ji ++;
				}
				ii ++;
			}
			
			return new GeoUniformScalarField2d(grid, data);
		}
	}
}
