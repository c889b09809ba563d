/*
 * A two-component double value with component-wise arithmetic, where a plain double operand is
 * first widened to both components. It also has swizzle-style accessors that read or reorder the
 * components, and the r and g properties alias x and y.
 */
using System;

namespace VisualEsse.DataEngine.Types
{
	public struct double2
	{
		public double2 ( double fx, double fy )
		{
			this.fx		= fx;
			this.fy		= fy;
		}
		public double2 ( double fx )
			: this ( fx, fx ) {}

		public static double2 operator + ( double2 a, double2 b )
		{
			return new double2( a.fx + b.fx, a.fy + b.fy );
		}

		/// <summary>
		/// The scalar is cast to double2 (b,b), so (1,2)+3 gives (4,5).
		/// </summary>
		public static double2 operator + ( double2 a, double b )
		{
			return a + (double2)b;
		}

		public static double2 operator + ( double a, double2 b )
		{
			return (double2)a + b;
		}

		public static double2 operator - ( double2 a, double2 b )
		{
			return new double2( a.fx - b.fx, a.fy - b.fy );
		}

		public static double2 operator - ( double2 a, double b )
		{
			return a - (double2)b;
		}

		/// <summary>
		/// The scalar is on the left here, so 10-(1,2) gives (9,8).
		/// </summary>
		public static double2 operator - ( double b, double2 a )
		{
			return (double2)b - a;
		}

		public static double2 operator - ( double2 a )
		{
			return new double2( -a.fx, -a.fy );
		}

		/// <summary>
		/// Multiplies component by component rather than taking a dot product: (1,2)*(3,4) gives
		/// (3,8).
		/// </summary>
		public static double2 operator * ( double2 a, double2 b )
		{
			return new double2( a.fx * b.fx, a.fy * b.fy );
		}

		public static double2 operator * ( double2 a, double b )
		{
			return a * (double2)b;
		}

		public static double2 operator * ( double a, double2 b )
		{
			return (double2)a * b;
		}

		/// <summary>
		/// Divides per component; a zero component in the divisor gives infinity or NaN under IEEE
		/// rules, with no exception.
		/// </summary>
		public static double2 operator / ( double2 a, double2 b )
		{
			return new double2( a.fx / b.fx, a.fy / b.fy );
		}

		public static double2 operator / ( double2 a, double b )
		{
			return a / (double2)b;
		}

		public static double2 operator / ( double a, double2 b )
		{
			return (double2)a / b;
		}

		public static explicit operator double2 ( double a )
		{
			return new double2( a, a );
		}

		/// <summary>
		/// The implicit conversion keeps only x and drops y, so a double2 passed where a double is
		/// expected loses its second component.
		/// </summary>
		public static implicit operator double ( double2 a )
		{
			return a.x;
		}

		public double x
		{
			get { return fx; } set { fx = value; }
		}

		public double y
		{
			get { return fy; } set { fy = value; }
		}

		public double2 xx
		{
			get { return new double2( fx ); }
		}

		public double2 yy
		{
			get { return new double2( fy ); }
		}

		public double2 xy
		{
			get { return new double2( fx, fy ); }
			set { fx = value.fx; fy = value.fy; }
		}

		/// <summary>
		/// The setter swaps as well: assigning (a,b) stores b in x and a in y.
		/// </summary>
		public double2 yx
		{
			get { return new double2( fy, fx ); }
			set { fx = value.fy; fy = value.fx; }
		}

		public double r
		{
			get { return fx; } set { fx = value; }
		}

		public double g
		{
			get { return fy; } set { fy = value; }
		}

		public static double2 Max ( double2 a, double2 b )
		{
			return new double2( Math.Max( a.x, b.x ), Math.Max( a.y, b.y ) );
		}

		public static double2 Min ( double2 a, double2 b )
		{
			return new double2( Math.Min( a.x, b.x ), Math.Min( a.y, b.y ) );
		}

		private double fx;
		private double fy;
	}
}
