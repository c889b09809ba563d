/*
 * Pairs two one-dimensional axes and serves knot coordinates by index pair.
 */
namespace VisualEsse.DataEngine.Types
{
	/// <summary>
	/// Product of two uniform grids: x along the width, y along the height.
	/// </summary>
	public class UniformGrid2d : IUniformGrid2d
	{
		UniformGrid1d x, y;

		public UniformGrid2d(UniformGrid1d x, UniformGrid1d y)
		{
			this.x = x;
			this.y = y;
		}

		public int Width { get { return x.Length; } }
		public int Height { get { return y.Length; } }
		public UniformGrid1d X { get { return x; } }
		public UniformGrid1d Y { get { return y; } }

		/// <summary>
		/// The same two axes are also exposed through the IUniformGrid2d and INonUniformGrid2d
		/// views.
		/// </summary>
		IUniformGrid1d IUniformGrid2d.X { get { return x; } }
		IUniformGrid1d IUniformGrid2d.Y { get { return y; } }
		INonUniformGrid1d INonUniformGrid2d.X { get { return x; } }
		INonUniformGrid1d INonUniformGrid2d.Y { get { return y; } }

		/// <summary>
		/// i indexes the x knots and j the y knots; an index out of range throws
		/// IndexOutOfRangeException.
		/// </summary>
		public Vector2d this[int i, int j]
		{
			get { return new Vector2d(x.Knots[i], y.Knots[j]); }
		}
	}
}
