using System;
using System.Collections.Generic;

namespace VisualEsse.DataEngine.Types
{
	/// <summary>
	/// A latitude-longitude rectangle. The left edge is kept in [-180, 180) and the right edge in
	/// (-180, 180]; a right edge west of the left edge crosses the dateline, and equal edges span
	/// the whole globe.
	/// </summary>
	public struct GeoRect
	{
		float left, right, bottom, top;

		public GeoRect(float left, float right, float bottom, float top)
		{
			this.left = GeoPoint.WrapLongitude(left);
			this.right = GeoPoint.WrapLongitude(right);
			if (this.right == -180f) this.right = 180f;
			this.bottom = bottom;
			this.top = top;
		}

		public GeoRect(GeoPoint lowerLeft, GeoPoint upperRight)
			: this(lowerLeft.Longitude, upperRight.Longitude,
				Math.Min(lowerLeft.Latitude, upperRight.Latitude), Math.Max(lowerLeft.Latitude, upperRight.Latitude))
		{
		}

		public static GeoRect Empty
		{
			get { return new GeoRect(0, 0, 0, 0); }
		}

		public float LeftLongitude { get { return left; } }
		public float RightLongitude { get { return right; } }
		public float BottomLatitude { get { return bottom; } }
		public float TopLatitude { get { return top; } }

		public GeoPoint LowerLeft { get { return new GeoPoint(bottom, left); } }
		public GeoPoint UpperRight { get { return new GeoPoint(top, right); } }

		public float WidthLongitude
		{
			get { return right - left <= 0 ? right - left + 360f : right - left; }
		}

		public float HeightLatitude
		{
			get { return top - bottom; }
		}

		public bool Contains(GeoRect r)
		{
			if (r.bottom < bottom || r.top > top) return false;
			if (WidthLongitude >= 360f) return true;
			float dLon = r.left - left;
			if (dLon < 0) dLon += 360f;
			return dLon + r.WidthLongitude <= WidthLongitude;
		}

		/// <summary>
		/// Splits the rectangle at the dateline into pieces whose left edge is west of the right one.
		/// </summary>
		public GeoRect[] GetSimpleRects()
		{
			if (left < right)
				return new GeoRect[] { this };
			return new GeoRect[] { new GeoRect(left, 180f, bottom, top), new GeoRect(-180f, right, bottom, top) };
		}

		/// <summary>
		/// The common parts of a and b; pieces that meet at the dateline are joined into one.
		/// </summary>
		public static GeoRect[] Intersect(GeoRect a, GeoRect b)
		{
			float bottom = Math.Max(a.bottom, b.bottom), top = Math.Min(a.top, b.top);
			List<GeoRect> parts = new List<GeoRect>();
			if (bottom >= top)
				return parts.ToArray();
			foreach (GeoRect ra in a.GetSimpleRects())
				foreach (GeoRect rb in b.GetSimpleRects())
				{
					float l = Math.Max(ra.left, rb.left), r = Math.Min(ra.right, rb.right);
					if (l < r) parts.Add(new GeoRect(l, r, bottom, top));
				}
			int east = parts.FindIndex(p => p.right == 180f && p.left > -180f);
			int west = parts.FindIndex(p => p.left == -180f && p.right < 180f);
			if (east >= 0 && west >= 0)
			{
				GeoRect joined = new GeoRect(parts[east].left, parts[west].right, bottom, top);
				parts[east] = joined;
				parts.RemoveAt(west);
			}
			return parts.ToArray();
		}

		/// <summary>
		/// Scales the width by kx and the height by ky about the centre; latitudes stay within ±90.
		/// </summary>
		public static GeoRect Inflate(GeoRect r, float kx, float ky)
		{
			float width = r.WidthLongitude * kx, height = r.HeightLatitude * ky;
			float centerLat = (r.bottom + r.top) / 2, centerLon = r.left + r.WidthLongitude / 2;
			float bottom = Math.Max(-90f, centerLat - height / 2), top = Math.Min(90f, centerLat + height / 2);
			if (width >= 360f)
				return new GeoRect(-180f, 180f, bottom, top);
			return new GeoRect(centerLon - width / 2, centerLon + width / 2, bottom, top);
		}

		public static bool operator ==(GeoRect a, GeoRect b)
		{
			return a.left == b.left && a.right == b.right && a.bottom == b.bottom && a.top == b.top;
		}

		public static bool operator !=(GeoRect a, GeoRect b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is GeoRect && this == (GeoRect)obj;
		}

		public override int GetHashCode()
		{
			return left.GetHashCode() ^ right.GetHashCode() ^ bottom.GetHashCode() ^ top.GetHashCode();
		}
	}
}
