/*
 * Rewrites an expression tree bottom-up: each node's children are optimized first, the node is
 * rebuilt around the results, and the rebuilt node is handed to the visitor, whose return value
 * replaces it. Lambdas, method calls, unary, binary, invocation and array-creation nodes are
 * descended into. Constants come back untouched and unvisited, and any other node goes straight to
 * the visitor without its children being optimized here.
 */
using System;
using System.Linq.Expressions;
using Dart;
using System.Linq;

namespace Dart.Optimization
{
    public class VisitOptimizer
    {
        public static Expression Optimize(Expression exp, IVisitor visitor)
        {
            if (exp is LambdaExpression)
            {
                LambdaExpression le = (LambdaExpression)exp;
                ParameterExpression[] pars = le.Parameters.ToArray();
                Expression body = Optimize(le.Body, visitor);
                // Rebuilding with the original delegate type and the same parameter objects keeps
                // the new body's references to those parameters valid.
                le = Expression.Lambda(le.Type, body, pars);
                return visitor.Visit(le);
            }
            else if (exp is MethodCallExpression)
            {
                MethodCallExpression mce = (MethodCallExpression)exp;
                Expression[] pars = new Expression[mce.Arguments.Count];
                int i = 0;
                foreach (Expression e in mce.Arguments)
                {
                    pars[i++] = Optimize(e, visitor);
                }
                // Only the arguments are optimized; the instance target, if there is one, is
                // reused as it is.
                mce = Expression.Call(mce.Object, mce.Method, pars);
                return visitor.Visit(mce);
            }
            else if (exp is ConstantExpression)
            {
                return exp;
            }
            else if (exp is UnaryExpression)
            {
                UnaryExpression ue = (UnaryExpression)exp;
                Expression op = Optimize(ue.Operand, visitor);
                // Passing the original node type, result type and operator method keeps
                // conversions and user-defined operators the same after the operand is replaced.
                ue = Expression.MakeUnary(ue.NodeType, op, ue.Type, ue.Method);
                return visitor.Visit(ue);
            }
            else if (exp is BinaryExpression)
            {
                BinaryExpression be = (BinaryExpression)exp;
                Expression left = Optimize(be.Left, visitor);
                Expression right = Optimize(be.Right, visitor);
                // IsLiftedToNull and the operator method are carried over so that nullable and
                // overloaded operators keep their meaning.
                be = Expression.MakeBinary(be.NodeType, left, right, be.IsLiftedToNull, be.Method);
                return visitor.Visit(be);
            }
            else if (exp is InvocationExpression)
            {
                InvocationExpression ie = (InvocationExpression)exp;
                Expression expr = Optimize(ie.Expression, visitor);
                Expression[] args = new Expression[ie.Arguments.Count];
                int i = 0;
                foreach (Expression e in ie.Arguments)
                {
                    args[i++] = Optimize(e, visitor);
                }
                ie = Expression.Invoke(expr, args);
                return visitor.Visit(ie);
            }
            else if (exp is NewArrayExpression)
            {
                NewArrayExpression nae = (NewArrayExpression)exp;
                // An initializer with no items has nothing to rebuild, so it is visited as it is.
                if (nae.Expressions.Count == 0)
                {
                    return visitor.Visit(nae);
                }

                Expression[] bounds = new Expression[nae.Expressions.Count];
                int i = 0;
                foreach (Expression e in nae.Expressions)
                {
                    bounds[i++] = Optimize(e, visitor);
                }

                // INIT
                if (nae.NodeType == ExpressionType.NewArrayInit)
                {
                    // The element type is taken from the array type, and for bounds nodes the
                    // number of bounds restores the rank, so an int[,] comes back as int[,].
                    nae = Expression.NewArrayInit(nae.Type.GetElementType(), bounds);
                }
                else
                {
                    nae = Expression.NewArrayBounds(nae.Type.GetElementType(), bounds);
                }

                return visitor.Visit(nae);
            }
            // OTHER
            return visitor.Visit(exp);
        }
    }
}
