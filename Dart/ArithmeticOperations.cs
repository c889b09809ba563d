/*
 * Static helpers marked as named operations. Round rounds midpoints away from zero and casts to
 * int, and max and min each have an int and a double overload under one shared name.
 */
using System;

namespace Dart
{
    [OperationContainer]
    public static class ArithmeticOperations
    {
		[OperationName("round")]
		public static int Round(double a)
		{
			// For example, 2.5 gives 3 and -2.5 gives -3.
			return (int)Math.Round(a, MidpointRounding.AwayFromZero);
		}

		[OperationName("max")]
		public static int Max(int a, int b)
		{
			return Math.Max(a, b);
		}

		[OperationName("max")]
		public static double Max(double a, double b)
		{
			return Math.Max(a, b);
		}

        [OperationName("min")]
        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        [OperationName("min")]
        public static double Min(double a, double b)
        {
            return Math.Min(a,b);
        }
    }
}
