/*
 * Builds arrays from an expression of the indices: a vector, a matrix from a two-index function,
 * or a matrix whose rows or columns are vectors the function returns. Each overload compiles the
 * expression once and calls it for every index, and the row and column forms reuse the vector form
 * and then copy its elements.
 */
using System;
using System.Linq.Expressions;

namespace Dart.Linq
{
    /// <summary>
    /// unfold: builds an array from a function of the indices
    /// </summary>
    [OperationContainer]
    public static class GenericUnfold
    {
        /// <summary>
        /// { f(0), ..., f(n-1) }
        /// </summary>
        [OperationName("unfold")]
        public static T[] Unfold<T>(int n, Expression<Func<int, T>> expr)
        {
            Func<int, T> f = expr.Compile();
            T[] res = new T[n];
            for (int i = 0; i < n; i++)
                res[i] = f(i);
            return res;
        }

        /// <summary>
        /// res[i, j] = f(i, j)
        /// </summary>
        [OperationName("unfold")]
        public static T[,] Unfold<T>(int n, int m, Expression<Func<int, int, T>> expr)
        {
            Func<int, int, T> f = expr.Compile();
            T[,] res = new T[n, m];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                    res[i, j] = f(i, j);
            return res;
        }

        /// <summary>
        /// Row i is f(i)
        /// </summary>
        [OperationName("unfold")]
        public static T[,] Unfold<T>(int n, Expression<Func<int, T[]>> expr)
        {
            T[][] rows = Unfold<T[]>(n, expr);
            // The width comes from row 0, so a shorter row leaves default values in its tail and a
            // longer one throws IndexOutOfRangeException. n = 0 gives a 0x0 array without calling
            // f.
            T[,] res = new T[n, n > 0 ? rows[0].Length : 0];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < rows[i].Length; j++)
                    res[i, j] = rows[i][j];
            return res;
        }

        /// <summary>
        /// Column j is f(j)
        /// </summary>
        [OperationName("unfold")]
        public static T[,] Unfold<T>(Expression<Func<int, T[]>> expr, int n)
        {
            // With f(j) = {j, 10*j} and n = 3, the result is 2x3 and column j holds j and 10*j.
            T[][] columns = Unfold<T[]>(n, expr);
            T[,] res = new T[n > 0 ? columns[0].Length : 0, n];
            for (int j = 0; j < n; j++)
                for (int i = 0; i < columns[j].Length; i++)
                    res[i, j] = columns[j][i];
            return res;
        }
    }
}
