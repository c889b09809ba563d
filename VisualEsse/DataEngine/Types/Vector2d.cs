/*
 * A two-component double vector with length and elementwise arithmetic.
 */
using System;

namespace VisualEsse.DataEngine.Types
{
	public struct Vector2d
	{
		public double x, y;

		public Vector2d(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public double Length
		{
			// Euclidean length, so (3, 4) gives 5.
			get { return Math.Sqrt(x * x + y * y); }
		}

		public static Vector2d operator +(Vector2d a, Vector2d b)
		{
			return new Vector2d(a.x + b.x, a.y + b.y);
		}

		public static Vector2d operator -(Vector2d a, Vector2d b)
		{
			return new Vector2d(a.x - b.x, a.y - b.y);
		}

		public static Vector2d operator *(Vector2d a, double k)
		{
			return new Vector2d(a.x * k, a.y * k);
		}

		/// <summary>
		/// Dividing by zero gives infinities or NaN, following IEEE arithmetic.
		/// </summary>
		public static Vector2d operator /(Vector2d a, double k)
		{
			return new Vector2d(a.x / k, a.y / k);
		}
	}
}
