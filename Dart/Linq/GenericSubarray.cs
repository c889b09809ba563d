/*
 * Implements the language's subarray operation for arrays of rank one to three, with one overload
 * for each mix of single and list indices. A single int fixes that dimension and drops it, while
 * an int[] keeps the dimension with the listed positions in their order, so the result's rank
 * equals the number of int[] arguments. Overloads that take only ints index directly; all the
 * others hand every index to Take, which builds the result through System.Array.
 */
using System;
using System.Collections.Generic;

namespace Dart.Linq
{
    /// <summary>
    /// subarray: picks elements of an array. Each index is an int (the dimension is dropped)
    /// or an int[] (the dimension keeps these indices, in this order).
    /// </summary>
    [OperationContainer]
    public static class GenericSubarray
    {
        [OperationName("subarray")]
        public static T[] Subarray<T>(T[] a, int[] indices)
        {
            return (T[])Take<T>(a, indices);
        }

        [OperationName("subarray")]
        public static T Subarray<T>(T[] a, int index)
        {
            return a[index];
        }

        [OperationName("subarray")]
        public static T[,] Subarray<T>(T[,] a, int[] x, int[] y)
        {
            // The casts hold because Take creates an array whose rank is the number of int[]
            // arguments, which here is two.
            return (T[,])Take<T>(a, x, y);
        }

        [OperationName("subarray")]
        public static T[] Subarray<T>(T[,] a, int[] x, int y)
        {
            return (T[])Take<T>(a, x, y);
        }

        [OperationName("subarray")]
        public static T[] Subarray<T>(T[,] a, int x, int[] y)
        {
            return (T[])Take<T>(a, x, y);
        }

        [OperationName("subarray")]
        public static T Subarray<T>(T[,] a, int x, int y)
        {
            return a[x, y];
        }

        [OperationName("subarray")]
        public static T[,,] Subarray<T>(T[,,] a, int[] x, int[] y, int[] z)
        {
            return (T[,,])Take<T>(a, x, y, z);
        }

        [OperationName("subarray")]
        public static T[,] Subarray<T>(T[,,] a, int[] x, int[] y, int z)
        {
            return (T[,])Take<T>(a, x, y, z);
        }

        [OperationName("subarray")]
        public static T[,] Subarray<T>(T[,,] a, int[] x, int y, int[] z)
        {
            return (T[,])Take<T>(a, x, y, z);
        }

        [OperationName("subarray")]
        public static T[,] Subarray<T>(T[,,] a, int x, int[] y, int[] z)
        {
            return (T[,])Take<T>(a, x, y, z);
        }

        [OperationName("subarray")]
        public static T[] Subarray<T>(T[,,] a, int[] x, int y, int z)
        {
            return (T[])Take<T>(a, x, y, z);
        }

        [OperationName("subarray")]
        public static T[] Subarray<T>(T[,,] a, int x, int[] y, int z)
        {
            return (T[])Take<T>(a, x, y, z);
        }

        [OperationName("subarray")]
        public static T[] Subarray<T>(T[,,] a, int x, int y, int[] z)
        {
            return (T[])Take<T>(a, x, y, z);
        }

        [OperationName("subarray")]
        public static T Subarray<T>(T[,,] a, int x, int y, int z)
        {
            return a[x, y, z];
        }

        /// <summary>
        /// Takes the source as System.Array so that one routine serves every rank, and each entry
        /// of indices is a boxed int or int[] in dimension order. For a 3x4 array a with indices
        /// {2,0} and 1, the result is {a[2,1], a[0,1]}.
        /// </summary>
        private static Array Take<T>(Array a, params object[] indices)
        {
            List<int> dims = new List<int>();
            List<int> lengths = new List<int>();
            int[] source = new int[indices.Length];
            // source starts out holding the fixed indices, while dims and lengths record which
            // positions vary and how many values each one takes.
            for (int k = 0; k < indices.Length; k++)
            {
                if (indices[k] is int[])
                {
                    dims.Add(k);
                    lengths.Add(((int[])indices[k]).Length);
                }
                else
                    source[k] = (int)indices[k];
            }

            Array result = Array.CreateInstance(typeof(T), lengths.ToArray());
            int[] target = new int[dims.Count];
            // Decodes n as a row-major position in the result, with the last kept dimension
            // varying fastest: with lengths {2,3}, n=4 gives target {1,1}. Entries of source for
            // kept dimensions are overwritten on every pass, and fixed entries stay as they are.
            // An empty int[] gives an empty result and no reads from a.
            for (int n = 0; n < result.Length; n++)
            {
                int rest = n;
                for (int d = dims.Count - 1; d >= 0; d--)
                {
                    target[d] = rest % lengths[d];
                    rest /= lengths[d];
                    source[dims[d]] = ((int[])indices[dims[d]])[target[d]];
                }
                result.SetValue(a.GetValue(source), target);
            }
            return result;
        }
    }
}
