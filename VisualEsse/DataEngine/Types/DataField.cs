/*
 * Pairs a grid with a data array of the same shape. The 2d and 3d classes check at construction
 * that each dimension of grid and array agrees and throw ArgumentException otherwise. The concrete
 * classes fix the grid and array interfaces, uniform or non-uniform and scalar or vector.
 * TemporalGrid stores a start, an end and a step without checking them.
 */
using System;

namespace VisualEsse.DataEngine.Types
{
	public class DataField<GridType, ArrayType>
	{
		protected GridType grid;
		protected ArrayType data;

		public DataField(GridType grid, ArrayType data)
		{
			this.grid = grid;
			this.data = data;
		}

		public GridType Grid { get { return grid; } }
		public ArrayType Data { get { return data; } }
	}

	public class DataField3d<GridType, ArrayType> : DataField<GridType, ArrayType>
		where GridType : IGrid3d
		where ArrayType : IArray3d
	{
		public DataField3d(GridType grid, ArrayType data)
			: base(grid, data)
		{
			// For example, a 10×20×5 grid with a 10×20×4 array throws because only the depths
			// differ.
			if (grid.Width != data.Width || grid.Height != data.Height || grid.Depth != data.Depth)
				throw new ArgumentException("DataField3d: data dimensions do not match");
		}
	}

	public class DataField2d<GridType, ArrayType> : DataField<GridType, ArrayType>
		where GridType : IGrid2d
		where ArrayType : IArray2d
	{
		public DataField2d(GridType grid, ArrayType data)
			: base(grid, data)
		{
			// Width and height must both match; a 30×40 grid with a 40×30 array throws.
			if (grid.Width != data.Width || grid.Height != data.Height)
				throw new ArgumentException("DataField2d: data dimensions do not match");
		}
	}

	public class UniformVector2dField2d : DataField2d<IUniformGrid2d, IVector2dArray2d>
	{
		public UniformVector2dField2d(IUniformGrid2d grid, IVector2dArray2d data)
			: base(grid, data)
		{
		}
	}

	public class NonUniformScalarField2d : DataField2d<INonUniformGrid2d, IScalarArray2d>
	{
		public NonUniformScalarField2d(INonUniformGrid2d grid, IScalarArray2d data)
			: base(grid, data)
		{
		}
	}

	public class UniformScalarField2d : DataField2d<IUniformGrid2d, IScalarArray2d>
	{
		public UniformScalarField2d(IUniformGrid2d grid, IScalarArray2d data)
			: base(grid, data)
		{
		}
	}

	/// <summary>
	/// default(TemporalGrid) holds DateTime.MinValue for both dates and a zero step.
	/// </summary>
	public struct TemporalGrid
	{
		DateTime dateFrom;
		DateTime dateTo;
		TimeSpan timeStep;

		public TemporalGrid(DateTime dateFrom, DateTime dateTo, TimeSpan timeStep)
		{
			this.dateFrom = dateFrom;
			this.dateTo = dateTo;
			this.timeStep = timeStep;
		}

		public DateTime DateFrom { get { return dateFrom; } }
		public DateTime DateTo { get { return dateTo; } }
		public TimeSpan TimeStep { get { return timeStep; } }
	}
}
