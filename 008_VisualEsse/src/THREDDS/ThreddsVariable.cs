using System;
namespace VisualEsse.THREDDS
{
	public class ThreddsVariable : ThreddsVariableDeclaration
	{
		Array data = null;

		internal ThreddsVariable(string name, Type type, int[] min, int[] max, int[] stride, Array data)
			: base(name, type, min, max, stride)
		{
			this.data = data;
		}

		public Array Data { get { return this.data; } set { this.data = value; } }
	}
}
