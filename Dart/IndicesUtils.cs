/*
 * Describe reduces an index array to its min, max and step, and calls it ordered only when it is a
 * non-descending run of equal steps.
 */
namespace Dart
{
	public static class IndicesUtils
	{
		public static void Describe(int[] indices, out int min, out int max, out int step,out  bool ordered)
		{
			if (indices.Length == 0)
			{
				min = max = step = -1;
				ordered = true;
			}
			else if (indices.Length == 1)
			{
				min = max = indices[0];
				step = 1;
				ordered = true;
			}
			else
			{
				step = indices[1] - indices[0];
				min = indices[0];
				max = indices[indices.Length - 1];
				ordered = true;
				// Descending input such as 5,3,1 is unordered: max resets to 5, the loop lowers
				// min to 1, and step becomes -1.
				if (max < min)
				{
					max = min;
					ordered = false;
				}
				for (int i = 1; i < indices.Length; i++)
				{
					if (min > indices[i])
					{
						ordered = false;
						min = indices[i];
					}
					else if (max < indices[i])
					{
						ordered = false;
						max = indices[i];
					}
					if (ordered)
						if (step != (indices[i] - indices[i - 1]))
							ordered = false;
				}
				if (ordered == false)
					step = -1;
			}
		}
	}
}
