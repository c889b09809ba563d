/*
 * Folds an array from right to left using a compiled two-argument lambda.
 */
using System;
using System.Linq.Expressions;

namespace Dart.Linq
{
    /// <summary>
    /// Класс, реализующий стандартные операции, использующиеся в проекте.
    /// </summary>
    [OperationContainer]
    public class GenericFold 
    {
        [OperationName("fold")]
        public static T Fold<T>(Expression<Func<T, T, T>> expr, T[] array)
        {
            T res = array[array.Length - 1];

            Func<T, T, T> f = expr.Compile();

            int i = array.Length - 1;
            // Pre-decrement skips the last element, which is already in res; for [1,2,3] with
            // (a,b)=>a-b this gives 1-(2-3)=2.
            while ((i = i - 1) >= 0)
            {
                res = f(array[i], res);
            }

            return res;
        }
    }
}
