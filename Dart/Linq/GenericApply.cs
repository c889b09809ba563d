/*
 * Implements the element-wise apply operation for plain arrays, each method tagged with
 * OperationName "apply". The binary overloads compile a two-argument expression and pair elements
 * at equal positions in one, two and three dimensions. The params overloads compile a FuncParams
 * delegate and pass it one value from each input per position. Every overload takes the result's
 * shape from the first array and compiles its expression once per call, before looping.
 */
using System;
using System.Linq.Expressions;
using Dart.Linq;

namespace Dart.Linq
{
    [OperationContainer()]
    public sealed class GenericApply
    {
        [OperationName("apply")]
        public static R[] Apply<T, R>(Expression<Func<T, T, R>> expr, T[] a, T[] b)
        {
            // The result length comes from a alone, and b is read at the same indices.
            Func<T, T, R> delg = expr.Compile();
            int length = a.Length;
            
            R[] res = new R[length];

            for (int i = 0; i < length; i++)
            {
                res[i] = delg(a[i], b[i]);
            }

            return res;
        }




        [OperationName("apply")]
        public static R[,] Apply<T, R>(Expression<Func<T, T, R>> expr, T[,] a, T[,] b)
        {
            Func<T, T, R> delg = expr.Compile();
            // Rows and columns are read from a; for a 2x3 a, the loops make six calls, filling
            // res[0,0] through res[1,2].
            int rowS = a.GetLength(0);
            int colS = a.GetLength(1);

            R[,] res = new R[rowS, colS];

            for (int i = 0; i < rowS; i++)
            {
                for (int j = 0; j < colS; j++)
                {
                    res[i, j] = delg(a[i,j], b[i,j]);
                }
            }

            return res;
        }



        [OperationName("apply")]
        public static R[,,] Apply<T, R>(Expression<Func<T, T, R>> expr, T[,,] a, T[,,] b)
        {
            Func<T, T, R> delg = expr.Compile();
            // Same scheme in three dimensions, with all extents taken from a.
            int aS = a.GetLength(0);
            int bS = a.GetLength(1);
            int cS = a.GetLength(2);

            R[,,] res = new R[aS, bS, cS];

            for (int i = 0; i < aS; i++)
            {
                for (int j = 0; j < bS; j++)
                {
                    for (int k = 0; k < cS; k++)
                    {
                        res[i, j, k] = delg(a[i, j, k], b[i, j, k]);
                    }
                }
            }

            return res;
        }
        
        
        
        
        ///////////////////////
        //  PARAMS FUNCTIONS //
        ///////////////////////
        
        
        [OperationName("apply")]
        public static T[] Apply<T>(Expression<FuncParams<T, T>> expr, params T[][] arrays)
        {
            // An empty params list has no first array to size the result, so it is rejected before
            // compiling.
            if (arrays.Length == 0)
            {
                throw new ApplicationException("apply requires at least one argument");
            }
            
            FuncParams<T, T> delg = expr.Compile();
            int size = arrays[0].Length;
            T[] res = new T[size];
            
            // Counts one to five each build a fresh argument array per element. For three inputs,
            // element i is delg(new T[] { arrays[0][i], arrays[1][i], arrays[2][i] }).
            if (arrays.Length == 1)
            {
                for(int i = 0; i < size; i++)
                {
                    res[i] = delg(new T[] { arrays[0][i] });
                }
            }
            else if (arrays.Length == 2)
            {
                for(int i = 0; i < size; i++)
                {
                    res[i] = delg(new T[] { arrays[0][i], arrays[1][i] });
                }
            }
            else if (arrays.Length == 3)
            {
                for(int i = 0; i < size; i++)
                {
                    res[i] = delg(new T[] { arrays[0][i], arrays[1][i], arrays[2][i] });
                }
            }
            else if (arrays.Length == 4)
            {
                for(int i = 0; i < size; i++)
                {
                    res[i] = delg(new T[] { arrays[0][i], arrays[1][i], arrays[2][i], arrays[3][i] });
                }
            }
            else if (arrays.Length == 5)
            {
                for(int i = 0; i < size; i++)
                {
                    res[i] = delg(new T[] { arrays[0][i], arrays[1][i], arrays[2][i], arrays[3][i], arrays[4][i] });
                }
            }
            else
            {
                // Six or more inputs share one buffer that is overwritten for each element and
                // passed to every call. A delegate that keeps its argument array therefore sees
                // later values.
                T[] objs = new T[arrays.Length];
                
                for(int i = 0; i < size; i++)
                {
                    for(int j = 0; j < objs.Length; j++)
                    {
                        objs[j] = arrays[j][i];
                    }
                    res[i] = delg(objs);
                }
            }

            return res;
        }
        
        
        [OperationName("apply")]
        public static T[,] Apply<T>(Expression<FuncParams<T, T>> expr, params T[][,] arrays)
        {
            // Matrix size comes from the first input and is used to index every input.
            int rowC = arrays[0].GetLength(0);
            int colC = arrays[0].GetLength(1);
            FuncParams<T, T> delg = expr.Compile();

            T[,] res = new T[rowC, colC];
            
            // Branches mirror the one-dimensional version, with a fresh argument array per cell
            // for up to five inputs.
            if (arrays.Length == 1)
            {
                for (int i = 0; i < rowC; i++)
                {
                    for (int j = 0; j < colC; j++)
                    {
                        res[i, j] = delg(new T[] { arrays[0][i,j] });
                    }
                }
            }
            else if (arrays.Length == 2)
            {
                for (int i = 0; i < rowC; i++)
                {
                    for (int j = 0; j < colC; j++)
                    {
                        res[i, j] = delg(new T[] { arrays[0][i,j], arrays[1][i,j] });
                    }
                }
            }
            else if (arrays.Length == 3)
            {
                for (int i = 0; i < rowC; i++)
                {
                    for (int j = 0; j < colC; j++)
                    {
                        res[i, j] = delg(new T[] { arrays[0][i,j], arrays[1][i,j], arrays[2][i,j] });
                    }
                }
            }
            else if (arrays.Length == 4)
            {
                for (int i = 0; i < rowC; i++)
                {
                    for (int j = 0; j < colC; j++)
                    {
                        res[i, j] = delg(new T[] { arrays[0][i,j], arrays[1][i,j], arrays[2][i,j], arrays[3][i,j] });
                    }
                }
            }
            else if (arrays.Length == 5)
            {
                for (int i = 0; i < rowC; i++)
                {
                    for (int j = 0; j < colC; j++)
                    {
                        res[i, j] = delg(new T[] { arrays[0][i,j], arrays[1][i,j], arrays[2][i,j], arrays[3][i,j], arrays[4][i,j] });
                    }
                }
            }
            else
            {
                // Shared buffer again for six or more inputs, refilled at each (i, j) before the
                // call.
                T[] objs = new T[arrays.Length];
                
                for (int i = 0; i < rowC; i++)
                {
                    for (int j = 0; j < colC; j++)
                    {
                        for(int h = 0; h < objs.Length; h++)
                        {
                            objs[h] = arrays[h][i,j];
                        }
                        
                        res[i, j] = delg(objs);
                    }
                }
            }

            return res;
        }
    }
}
