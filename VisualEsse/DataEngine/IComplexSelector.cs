using System.Collections;

namespace VisualEsse.DataEngine
{
	/// <summary>
	/// A choice made in steps: the values at each level depend on the values chosen at the levels before.
	/// </summary>
	public interface IComplexSelector
	{
		int Levels { get; }
		IEnumerable ValuesAtLevel(int level, object[] values);
		object[] Find(object value);
		int GetNumberOfValuesAtLevel(int level, object[] values);
	}
}
