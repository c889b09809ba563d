/*
 * Declares a source of two-dimensional gridded data, read by geographic rectangle.
 */
using VisualEsse.DataEngine.Types;

namespace VisualEsse.DataEngine
{
	public interface IGrid2dDataSource
	{
		GeoRect DataDefinitionRectangle { get; }
		object GetData(GeoRect region);
		IGrid2d GetGrid();
	}
}
