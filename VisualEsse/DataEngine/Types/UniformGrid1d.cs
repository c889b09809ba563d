/*
 * Computes one axis's knots once, and the two-dimensional grids index them directly.
 */
namespace VisualEsse.DataEngine.Types
{
	/// <summary>
	/// Knots origin + i * step for i in [0, length).
	/// </summary>
	public class UniformGrid1d : IUniformGrid1d
	{
		int length;
		double origin, step;
		double[] knots;

		public UniformGrid1d(int length, double origin, double step)
		{
			this.length = length;
			this.origin = origin;
			this.step = step;
			// For example, length 3, origin 10 and step 0.5 give 10, 10.5 and 11.
			knots = new double[length];
			for (int i = 0; i < length; i++)
				knots[i] = origin + i * step;
		}

		public int Length { get { return length; } }
		public double Origin { get { return origin; } }
		public double Step { get { return step; } }
		/// <summary>
		/// Returns the stored array itself, not a copy.
		/// </summary>
		public double[] Knots { get { return knots; } }
	}
}
