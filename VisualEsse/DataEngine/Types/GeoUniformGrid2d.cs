namespace VisualEsse.DataEngine.Types
{
	/// <summary>
	/// Uniform grid whose x knots are longitudes and y knots are latitudes, in degrees.
	/// </summary>
	public class GeoUniformGrid2d : UniformGrid2d
	{
		public GeoUniformGrid2d(UniformGrid1d longitudes, UniformGrid1d latitudes)
			: base(longitudes, latitudes)
		{
		}

		/// <summary>
		/// Knots from the lower left corner of the domain to its upper right corner, both included.
		/// </summary>
		public GeoUniformGrid2d(GeoPoint step, GeoRect domain)
			: this(new UniformGrid1d((int)System.Math.Round(domain.WidthLongitude / step.Longitude) + 1, domain.LeftLongitude, step.Longitude),
				new UniformGrid1d((int)System.Math.Round(domain.HeightLatitude / step.Latitude) + 1, domain.BottomLatitude, step.Latitude))
		{
		}

		public UniformGrid1d Longitudes { get { return X; } }
		public UniformGrid1d Latitudes { get { return Y; } }
		public double LongStep { get { return X.Step; } }
		public double LatStep { get { return Y.Step; } }
		public GeoPoint Step { get { return new GeoPoint((float)LatStep, (float)LongStep); } }

		public GeoPoint FirstPoint
		{
			get { return new GeoPoint((float)Y.Origin, (float)X.Origin); }
		}

		public GeoPoint LastPoint
		{
			get { return new GeoPoint((float)Y.Knots[Height - 1], (float)X.Knots[Width - 1]); }
		}

		public GeoRect Domain
		{
			get { return new GeoRect(FirstPoint, LastPoint); }
		}
	}
}
