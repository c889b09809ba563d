using System.Linq.Expressions;

namespace Dart.Linq
{
    /// <summary>
    /// A value of the typed builder that is not computed yet: the expression that computes it.
    /// </summary>
    /// <typeparam name="T">Type of the value, or of its elements</typeparam>
    public abstract class LazyReference<T>
    {
        private Expression expression;

        protected LazyReference(LambdaExpression lambda)
        {
            this.expression = lambda.Body;
        }

        /// <summary>
        /// The expression that computes the value (the lambda's body)
        /// </summary>
        public Expression Expression
        {
            get { return expression; }
        }
    }
}
