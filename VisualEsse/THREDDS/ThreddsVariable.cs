/*
 * Adds a data array to a variable declaration. The shorter constructors wrap scalar min, max and
 * stride values into one-element or two-element arrays for one- or two-dimensional variables.
 */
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

		internal ThreddsVariable(string name, Type type, int min, int max, int stride, Array data)
			: this(name, type, new int[] { min }, new int[] { max }, new int[] { stride }, data)
		{
		}

		internal ThreddsVariable(string name, Type type, int min, int max, int stride,
			int min2, int max2, int stride2, Array data)
			: this(name, type, new int[] { min, min2 }, new int[] { max, max2 }, new int[] { stride, stride2 }, data)
		{
		}

		/// <summary>
		/// Data starts null unless passed in and can be replaced after construction.
		/// </summary>
		public Array Data { get { return this.data; } set { this.data = value; } }
	}
}
