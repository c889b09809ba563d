/*
 * Builds a runnable DartProgram from one expression tree. Optimize first runs each added visitor
 * over the tree in the order it was added, then hands the result to LambdaOptimizer.
 * LambdaOptimizer splits the tree into a list of expressions and a parallel list of value slots.
 * MakeMetadata is shared with LambdaOptimizer: it gives every node a structural hash and the set
 * of parameters it depends on.
 */
using System;
using System.Linq;
using Dart.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Dart.Optimization
{
    /// <summary>
    /// Represents a expression optimizer
    /// </summary>
    public class ExpressionOptimizer
    {
        /// <summary>
        /// Root expression given to the constructor; Optimize reads it but does not replace it, so
        /// calling Optimize again starts from the same tree.
        /// </summary>
        private Expression expression;
        /// <summary>
        /// Visitors run in insertion order, so each one sees the output of the one before it.
        /// </summary>
        private List<IVisitor> visitors;

        /// <summary>
        /// When false, the program holds the whole expression as its single entry with one null
        /// value slot.
        /// </summary>
        private bool removeCommonExpressions = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="expression">Expression</param>
        public ExpressionOptimizer(Expression expression)
        {
            this.expression = expression;
            visitors = new List<IVisitor>();
        }

        /// <summary>
        /// Add vitors to processing pipe
        /// </summary>
        /// <param name="visitor">Visitor</param>
        public void AddVisitor(IVisitor visitor)
        {
            visitors.Add(visitor);
        }

        /// <summary>
        /// Optimize
        /// </summary>
        public DartProgram Optimize()
        {
            // Visitors run before stubbing, so LambdaOptimizer builds its metadata on the already
            // rewritten tree.
            Expression expression = ApplyVisitors(this.expression, visitors);
            List<Expression> expressions;
            List<object> objects;

            if (removeCommonExpressions)
            {
                LambdaOptimizer op = new LambdaOptimizer(expression);
                op.Optimize();

                expressions = op.Sequence;
                objects = op.Values;
            }
            else
            {
                // Keeps the same shape as the LambdaOptimizer output: entry 0 is the expression,
                // and its value slot is null.
                expressions = new List<Expression>();
                expressions.Add(expression);

                objects = new List<object>();
                objects.Add(null);
            }

            return new DartProgram(expressions, objects);
        }

        /// <summary>
        /// Make expression metadata
        /// </summary>
        /// <param name="expression">Expression</param>
        /// <returns>Expression metadata</returns>
        public static ExpressionMetadata<ExpressionNodeExtension> MakeMetadata(Expression expression)
        {
            // BuildExtension reads metadata[x] for each child, so BuildForEach is expected to
            // build child entries before their parent.
            return ExpressionMetadata<ExpressionNodeExtension>.BuildForEach(expression, BuildExtension);
        }

        /// <summary>
        /// A parameter node depends on itself. Any other node combines its children's hashes with
        /// its own and collects the parameters they use. A lambda child's own parameters are left
        /// out, because they are bound inside that lambda and are not free in the parent.
        /// </summary>
        private static ExpressionNodeExtension BuildExtension(Expression exp, ExpressionMetadata<ExpressionNodeExtension> metadata)
        {
            int h = 0;
            if (exp.NodeType == ExpressionType.Parameter)
            {
                ExpressionNodeExtension r = new ExpressionNodeExtension();
                r.Hash = GetHash(exp);
                r.AddIfNotExist((ParameterExpression)exp);
                return r;
            }
            else
            {
                ExpressionNodeExtension r = new ExpressionNodeExtension();
                foreach (Expression x in exp.GetChildren())
                {
                    ExpressionNodeExtension metam = metadata[x];
                    // XOR makes the hash ignore child order, and equal child hashes cancel: for x
                    // + x the two child hashes XOR to 0, leaving only the node's own hash.
                    h ^= metam.Hash;
                    if (x.NodeType == ExpressionType.Lambda)
                    {
                        LambdaExpression xl = (LambdaExpression)x;
                        foreach (ParameterExpression p in metam.DependsOnParameters)
                        {
                            if (!xl.Parameters.Contains(p))
                                r.AddIfNotExist(p);
                        }
                    }
                    else
                        r.AddIfNotExist(metam.DependsOnParameters);
                }
                r.Hash = h ^ GetHash(exp);
                return r;
            }
        }

        /// <summary>
        /// Get hashcode of expression
        /// </summary>
        /// <param name="exp">Expression</param>
        /// <returns>Hashcode</returns>
        internal static int GetHash(Expression exp)
        {
            // Constants hash by their value and parameters by their name. Every other node hashes
            // by its runtime class only, so two nodes of the same class get the same value here
            // whatever their operator or member.
            if (exp.NodeType == ExpressionType.Constant)
            {
                return ((ConstantExpression)exp).Value.GetHashCode();
            }
            else if (exp.NodeType == ExpressionType.Parameter)
            {
                ParameterExpression parex = (ParameterExpression)exp;
                return parex.GetType().GetHashCode() ^ parex.Name.GetHashCode();
            }
            else
                return exp.GetType().GetHashCode();
        }

        private static Expression ApplyVisitors(Expression expression, IEnumerable<IVisitor> visitors)
        {
            if (visitors == null)
                return expression;

            foreach (IVisitor visitor in visitors)
            {
                // A visitor that throws is skipped: expression keeps the value it had before that
                // visitor, and the remaining visitors still run on it.
                try
                {
                    expression = VisitOptimizer.Optimize(expression, visitor);
                }
                catch (Exception)
                {
                }
            }

            return expression;
        }

        /// <summary>
        /// Check if an expression is lambda; if not make it a lambda
        /// </summary>
        /// <param name="expression">Expression</param>
        /// <returns>Lambda expression</returns>
        private static LambdaExpression ToLambda(Expression expression)
        {
            // An expression that is not a lambda is wrapped in a lambda with no parameters, and
            // the body is left unchanged.
            if (expression.NodeType == ExpressionType.Lambda)
                return (LambdaExpression)expression;

            return Expression.Lambda(expression);
        }
    }
}
