/*
 * Describes one variable of a remote dataset as a type plus, for each dimension, an inclusive
 * index range and a stride. The constructor checks that the three arrays have equal length. Min,
 * Max and Stride read only the first dimension. ToString prints each dimension as
 * [min:stride:max].
 */
using System;
using System.Text;

namespace VisualEsse.THREDDS
{
	public class ThreddsVariableDeclaration
	{
		string name;
		int[] min;
		int[] max;
		int[] stride;
		Type type;
		
		internal ThreddsVariableDeclaration
		(string name, Type type, int[] min, int[] max, int[] stride)
		{
			this.name = name;
			this.type = type;
			if (min.Length != max.Length || max.Length != stride.Length)
				throw new ArgumentException("Array sizes do not match");
				
			this.min = min;
			this.max = max;
			this.stride = stride;
		}
		
		public string Name
		{
			get { return name; }
		}
		
		public int Dimensions
		{
			get { return min.Length; }
		}
		
		public bool IsTwoDimensional
		{
			get { return Dimensions == 2; }
		}
		
		public int Length
		{
			get
			{
				int length = 1;
				for (int i = 0; i < min.Length; i ++)
					length *= (int) Math.Ceiling(((double)(max[i] - min[i] + 1) / stride[i]));
				return length;
			}
		}
		
		public int Min
		{
			get { return min[0]; }
		}
		
		public int Max
		{
			get { return max[0]; }
		}
		
		public int Stride
		{
			get { return stride[0]; }
		}
		
		public int GetMin(int index)
		{
			return min[index];
		}
		
		public int GetMax(int index)
		{
			return max[index];
		}
		
		public int GetStride(int index)
		{
			return stride[index];
		}
		
		public Type Type
		{
			get { return type; }
		}
		
		public override string ToString()
		{
			StringBuilder str = new StringBuilder();
			str.Append(type.Name);
			str.Append(' ');
			for (int i = 0; i < Dimensions; i ++)
			{
				str.Append('[');
				str.Append(min[i]);
				str.Append(':');
				str.Append(stride[i]);
				str.Append(':');
				str.Append(max[i]);
				str.Append(']');
			}
			return str.ToString();
		}
	}
}
