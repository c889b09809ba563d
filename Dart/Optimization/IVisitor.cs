using System.Linq.Expressions;

namespace Dart.Optimization
{
    /// <summary>
    /// Describes an expression optimizer that visits a node and returns its rewritten form.
    /// </summary>
    public interface IVisitor
    {
        Expression Visit(Expression node);
    }
}
