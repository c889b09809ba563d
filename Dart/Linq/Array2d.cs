using System;
using System.Linq.Expressions;

namespace Dart.Linq
{
    /// <summary>
    /// Lazy reference to a two-dimensional array
    /// </summary>
    public class Array2d<T> : LazyReference<T>
    {
        public Array2d(Expression<Func<T[,]>> lambda)
            : base(lambda)
        {
        }
    }
}
