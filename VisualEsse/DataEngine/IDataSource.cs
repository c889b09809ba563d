/*
 * Declares a single untyped GetData call for sources of any data.
 */
namespace VisualEsse.DataEngine
{
	public interface IDataSource
	{
		object GetData();
	}
}
