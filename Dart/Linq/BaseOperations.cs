/*
 * Builds deferred array operations as expression trees. Each public method asks a shared
 * OperationLibrary for a method registered under an operation name, matching the element type T
 * and the exact parameter types. It wraps its inputs' Expressions in an Expression.Call and
 * returns a Scalar, Array1d or Array2d holding a parameterless lambda around that call. No
 * operation runs while the tree is built; the work happens only when the returned lambda is later
 * compiled and invoked.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;


namespace Dart.Linq
{
    public class BaseOperations
    {
        /// <summary>
        /// Set only by the static constructor, which C# runs before any static member of this class
        /// is used, so every lookup below sees a filled library.
        /// </summary>
        private static OperationLibrary lib;

        static BaseOperations()
        {
            lib = new OperationLibrary();
            // Registration has to precede every GetMethod call; AddMethods receives the assembly
            // that defines BaseOperations.
            lib.AddMethods(typeof(BaseOperations).Assembly);
        }
        
        
        /// <summary>
        /// Builds a call to a method the caller has already chosen. An argument that is an
        /// Expression is used as is, and a LazyReference&lt;T&gt; contributes its Expression, so
        /// raw nodes and lazy references can be mixed.
        /// </summary>
        public static Scalar<T> CallScalarExpression<T>(MethodInfo method, params object[] args) where T : struct
        {
            Expression[] callArgs = new Expression[args.Length];
            
            for(int i = 0; i < args.Length; i++)
            {
                object o = args[i];

                if (o is Expression)
                {
                    callArgs[i] = (Expression)o;
                }
                else if (o is LazyReference<T>)
                {
                    callArgs[i] = ((LazyReference<T>)o).Expression;
                }
            }
            
            // Expression.Call checks the argument count and types against the method's parameters
            // and throws ArgumentException on a mismatch.
            Expression bodyRes = Expression.Call(method, callArgs);
            return new Scalar<T>(Expression.Lambda<Func<T>>(bodyRes));
        }
        


        #region StandardExpressions
        
        ///////////////////////////////////
        ///     REDUCTION  
        ///////////////////////////////////
        
        public static Scalar<int> GetLength<T>(Array1d<T> array)
        {
            // For Array1d<int>, the library is asked for GetLength with type argument int and the
            // single parameter type int[].
            System.Reflection.MethodInfo method = lib.GetMethod("GetLength", typeof(T), new Type[] { typeof(T[]) });
            Expression bodyRes = Expression.Call(method, new Expression[] { array.Expression });
            return new Scalar<int>(Expression.Lambda<Func<int>>(bodyRes));
        }
        
        
        public static Scalar<int> GetLength<T>(Array2d<T> array, Scalar<int> dimension)
        {
            // The dimension is itself a deferred Scalar<int>, so both the array and the index are
            // evaluated only when the resulting lambda runs.
            System.Reflection.MethodInfo method = lib.GetMethod("GetLength", typeof(T), new Type[] { typeof(T[,]), typeof(int) });
            Expression bodyRes = Expression.Call(method, new Expression[] { array.Expression, dimension.Expression });
            return new Scalar<int>(Expression.Lambda<Func<int>>(bodyRes));
        }

        
        
        



        ///////////////////////////////////
        ///     SUBARRAY  
        ///////////////////////////////////
        
        
        public static Array1d<T> Subarray<T>(Array1d<T> a, Array1d<int> indices)
        {
            // Across the Subarray overloads, each Array1d<int> index keeps its dimension and each
            // Scalar<int> index removes one, which fixes the result type. Here an index array on a
            // vector yields Array1d<T>, while the next overload's single index yields Scalar<T>.
            System.Reflection.MethodInfo method = lib.GetMethod("subarray", typeof(T), new Type[] { typeof(T[]), typeof(int[]) });
            Expression bodyRes = Expression.Call(method, a.Expression, indices.Expression);
            return new Array1d<T>(Expression.Lambda<Func<T[]>>(bodyRes));
        }
        
        
        public static Scalar<T> Subarray<T>(Array1d<T> a, Scalar<int> index) where T : struct
        {
            System.Reflection.MethodInfo method = lib.GetMethod("subarray", typeof(T), new Type[] { typeof(T[]), typeof(int) });
            Expression bodyRes = Expression.Call(method, a.Expression, index.Expression);
            return new Scalar<T>(Expression.Lambda<Func<T>>(bodyRes));
        }
        
        
        public static Array2d<T> Subarray<T>(Array2d<T> a, Array1d<int> indicesX, Array1d<int> indicesY)
        {
            System.Reflection.MethodInfo method = lib.GetMethod("subarray", typeof(T), new Type[] { typeof(T[,]), typeof(int[]), typeof(int[]) });
            Expression bodyRes = Expression.Call(method, a.Expression, indicesX.Expression, indicesY.Expression);
            return new Array2d<T>(Expression.Lambda<Func<T[,]>>(bodyRes));  
        }
        
        
        
        
        public static Array1d<T> Subarray<T>(Array2d<T> a, Array1d<int> indicesX, Scalar<int> indexY)
        {
            // Index array on the first dimension and a single index on the second leaves one
            // dimension. The parameter order (T[,], int[], int) distinguishes this lookup from the
            // next overload's (T[,], int, int[]).
            System.Reflection.MethodInfo method = lib.GetMethod("subarray", typeof(T), new Type[] { typeof(T[,]), typeof(int[]), typeof(int) });
            Expression bodyRes = Expression.Call(method, a.Expression, indicesX.Expression, indexY.Expression);
            return new Array1d<T>(Expression.Lambda<Func<T[]>>(bodyRes));
        }
        
        
        public static Array1d<T> Subarray<T>(Array2d<T> a, Scalar<int> indexX, Array1d<int> indicesY)
        {
            System.Reflection.MethodInfo method = lib.GetMethod("subarray", typeof(T), new Type[] { typeof(T[,]), typeof(int), typeof(int[]) });
            Expression bodyRes = Expression.Call(method, a.Expression, indexX.Expression, indicesY.Expression);
            return new Array1d<T>(Expression.Lambda<Func<T[]>>(bodyRes));
        }
        
        
        public static Scalar<T> Subarray<T>(Array2d<T> a, Scalar<int> indexX, Scalar<int> indexY) where T: struct
        {
            // Both indices are scalars, so both dimensions collapse to one element.
            System.Reflection.MethodInfo method = lib.GetMethod("subarray", typeof(T), new Type[] { typeof(T[,]), typeof(int), typeof(int) });
            Expression bodyRes = Expression.Call(method, a.Expression, indexX.Expression, indexY.Expression);
            return new Scalar<T>(Expression.Lambda<Func<T>>(bodyRes));
        }
        
        


        ///////////////////////////////////
        ///     FOLD
        ///////////////////////////////////

        public static Scalar<T> Fold<T>(Expression<Func<T, T, T>> func, Array1d<T> array) where T : struct
        {
            // func is passed as an expression node itself. Because the target parameter type is
            // Expression<Func<T, T, T>>, Expression.Call quotes the lambda, and the operation
            // receives the tree rather than a delegate.
            System.Reflection.MethodInfo method = lib.GetMethod("fold", typeof(T), new Type[] { typeof(Expression<Func<T, T, T>>), typeof(T[]) });
            Expression bodyRes = Expression.Call(method, new Expression[] { func, array.Expression });
            return new Scalar<T>(Expression.Lambda<Func<T>>(bodyRes));
        }



        ///////////////////////////////////
        ///     APPLY  
        ///////////////////////////////////
       
        
        
        public static Array1d<T> Apply<T>(Expression<FuncParams<T, T>> func, params Array1d<T>[] arrays)
        {
            // The lookup names the params form taking a T[][], so the inputs must be packed into
            // one array value rather than passed as separate call arguments.
            System.Reflection.MethodInfo method = lib.GetMethod("apply", typeof(T), new Type[] { typeof(Expression<FuncParams<T, T>>), typeof(T[][]) });
            
            Expression[] args = new Expression[arrays.Length];
            
            for(int i = 0; i < arrays.Length; i++)
            {
                args[i] = arrays[i].Expression;
            }

            // With inputs a and b, the operation receives the expression new T[][] { a, b }, in
            // the order the inputs were given.
            Expression arrayArgs = Expression.NewArrayInit(typeof(T[]), args);
            Expression bodyRes = Expression.Call(method, func, arrayArgs);
            
            return new Array1d<T>(Expression.Lambda<Func<T[]>>(bodyRes));
        }



        public static Array2d<T> Apply<T>(Expression<FuncParams<T, T>> func, params Array2d<T>[] arrays)
        {
            System.Reflection.MethodInfo method = lib.GetMethod("apply", typeof(T), new Type[] { typeof(Expression<FuncParams<T, T>>), typeof(T[][,]) });
            
            Expression[] args = new Expression[arrays.Length];
            
            for(int i = 0; i < arrays.Length; i++)
            {
                args[i] = arrays[i].Expression;
            }

            // Same packing for matrices, producing a T[][,].
            Expression arrayArgs = Expression.NewArrayInit(typeof(T[,]), args);
            Expression bodyRes = Expression.Call(method, func, arrayArgs);

            return new Array2d<T>(Expression.Lambda<Func<T[,]>>(bodyRes));
        }
        
        
        
        
        
        ///////////////////////////////////
        ///     SELECT  
        ///////////////////////////////////
        
        
        
        public static Array1d<T> Select<T>(Array1d<T> array, Expression<SelectPredecate<T>> predicate)
        {

            // The predicate type is the SelectPredecate<T> delegate rather than Func<T, bool>, and
            // the lookup names that exact expression type.
            System.Reflection.MethodInfo method = lib.GetMethod("select", typeof(T), new Type[] { typeof(T[]), typeof(Expression<SelectPredecate<T>>) });

            Expression bodyRes = Expression.Call(method, array.Expression, predicate);

            return new Array1d<T>(Expression.Lambda<Func<T[]>>(bodyRes));
        }




        ///////////////////////////////////
        ///     UNFOLD
        ///////////////////////////////////
        
        
        public static Array1d<T> Unfold<T>(Scalar<int> n, Expression<Func<int, T>> func) where T : struct
        {
            System.Reflection.MethodInfo method = lib.GetMethod("unfold", typeof(T), new Type[] { typeof(int), typeof(Expression<Func<int, T>>) });
            Expression bodyRes = Expression.Call(method, new Expression[] { n.Expression, func } );
            return new Array1d<T>(Expression.Lambda<Func<T[]>>(bodyRes));
        }
        
        
        public static Array2d<T> Unfold<T>(Scalar<int> n, Scalar<int> m, Expression<Func<int, int, T>> func) where T : struct
        {
            System.Reflection.MethodInfo method = lib.GetMethod("unfold", typeof(T), new Type[] { typeof(int), typeof(int), typeof(Expression<Func<int, int, T>>) });
            Expression bodyRes = Expression.Call(method, new Expression[] { n.Expression, m.Expression, func });
            return new Array2d<T>(Expression.Lambda<Func<T[,]>>(bodyRes));
        }



        public static Array2d<T> Unfold<T>(Scalar<int> n, Expression<Func<int, T[]>> func)
        {
            // This overload and the next take the same two inputs in opposite order. Their
            // GetMethod type lists differ only in that order, which is what selects a different
            // unfold.
            System.Reflection.MethodInfo method = lib.GetMethod("unfold", typeof(T), new Type[] { typeof(int), typeof(Expression<Func<int, T[]>>) });
            Expression bodyRes = Expression.Call(method, new Expression[] { n.Expression, func } );
            return new Array2d<T>(Expression.Lambda<Func<T[,]>>(bodyRes));
        }

        
        public static Array2d<T> Unfold<T>(Expression<Func<int, T[]>> func, Scalar<int> n)
        {
            System.Reflection.MethodInfo method = lib.GetMethod("unfold", typeof(T), new Type[] { typeof(Expression<Func<int, T[]>>), typeof(int) });
            Expression bodyRes = Expression.Call(method, new Expression[] { func, n.Expression } );
            return new Array2d<T>(Expression.Lambda<Func<T[,]>>(bodyRes));
        }
        
        
        #endregion
    }
}
