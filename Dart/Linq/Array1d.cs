using System;
using System.Linq.Expressions;

namespace Dart.Linq
{
    /// <summary>
    /// Lazy reference to a one-dimensional array
    /// </summary>
    public class Array1d<T> : LazyReference<T>
    {
        public Array1d(Expression<Func<T[]>> lambda)
            : base(lambda)
        {
        }
    }
}
