/*
 * Filters an array by a compiled predicate, keeping matching elements in their original order. An
 * empty input or no matches gives an empty array. The two "select" overloads differ only in
 * predicate type, SelectPredecate<T> or Func<T, bool>.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Dart.Linq
{
    [OperationContainer]
    public static class GenericSelect
    {
        [OperationName("select")]
        public static T[] Select<T>(T[] array, Expression<SelectPredecate<T>> predicate)
        {
            List<T> result = new List<T>();

            SelectPredecate<T> func = predicate.Compile();

            for (int i = 0; i < array.Length; i++)
            {
                if (func(array[i]))
                {
                    result.Add(array[i]);
                }
            }

            // ToArray copies the matches into an array sized exactly to their count.
            return result.ToArray();
        }
        
        
        [OperationName("select")]
        public static T[] Select<T>(T[] array, Expression<Func<T, bool>> predicate)
        {
            List<T> result = new List<T>();

            Func<T, bool> func = predicate.Compile();

            for (int i = 0; i < array.Length; i++)
            {
                if (func(array[i]))
                {
                    result.Add(array[i]);
                }
            }

            return result.ToArray();
        }
    }
}
