using System;

namespace VisualEsse.DataEngine.Types
{
	/// <summary>
	/// A point on the globe in degrees. The longitude is kept in [-180, 180), so 180 reads back
	/// as -180.
	/// </summary>
	public struct GeoPoint
	{
		/// <summary>
		/// Kind of the source the point was read from.
		/// </summary>
		public enum Range { Points, OblastImage, AboveMslAlitiude_0_30000_KM, Int12b }

		float latitude, longitude;

		public GeoPoint(float latitude, float longitude)
		{
			this.latitude = latitude;
			this.longitude = WrapLongitude(longitude);
		}

		public GeoPoint(float latitude, float longitude, Range range) : this(latitude, longitude)
		{
		}

		public float Latitude
		{
			get { return latitude; }
			set { latitude = value; }
		}

		public float Longitude
		{
			get { return longitude; }
			set { longitude = WrapLongitude(value); }
		}

		/// <summary>
		/// Maps a longitude into [-180, 180).
		/// </summary>
		internal static float WrapLongitude(float lon)
		{
			lon = (float)Math.IEEERemainder(lon, 360.0);
			return lon >= 180f ? lon - 360f : lon;
		}

		/// <summary>
		/// Latitude difference b - a and the eastward longitude distance from a to b in [0, 360).
		/// </summary>
		public static void CircleDistance(GeoPoint a, GeoPoint b, out float dLat, out float dLon)
		{
			dLat = b.latitude - a.latitude;
			dLon = b.longitude - a.longitude;
			if (dLon < 0) dLon += 360f;
		}

		/// <summary>
		/// Eastward width from a to b; equal longitudes span the whole globe (360).
		/// </summary>
		public static float GetWidthLongitude(GeoPoint a, GeoPoint b)
		{
			float d = b.longitude - a.longitude;
			return d <= 0 ? d + 360f : d;
		}

		public static float GetHeightLatitude(GeoPoint a, GeoPoint b)
		{
			return b.latitude - a.latitude;
		}

		/// <summary>
		/// Point on a sphere of radius r: x towards (0, 0), y towards (0, 90), z towards the north pole.
		/// </summary>
		public static Vector3d ToCartesian(GeoPoint p, float r)
		{
			double lat = p.latitude * Math.PI / 180, lon = p.longitude * Math.PI / 180;
			Vector3d v;
			v.x = r * Math.Cos(lat) * Math.Cos(lon);
			v.y = r * Math.Cos(lat) * Math.Sin(lon);
			v.z = r * Math.Sin(lat);
			return v;
		}

		public static bool operator ==(GeoPoint a, GeoPoint b)
		{
			return a.latitude == b.latitude && a.longitude == b.longitude;
		}

		public static bool operator !=(GeoPoint a, GeoPoint b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is GeoPoint && this == (GeoPoint)obj;
		}

		public override int GetHashCode()
		{
			return latitude.GetHashCode() ^ longitude.GetHashCode();
		}
	}
}
