using System;
using System.Linq.Expressions;

namespace Dart.Linq
{
    /// <summary>
    /// Lazy reference to a scalar
    /// </summary>
    public class Scalar<T> : LazyReference<T> where T : struct
    {
        public Scalar(Expression<Func<T>> lambda)
            : base(lambda)
        {
        }
    }
}
