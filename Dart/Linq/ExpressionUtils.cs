/*
 * Lists the direct child nodes of one expression node as a lazy sequence, so a caller can walk a
 * whole tree by calling GetChildren again on each child. Lambda, method call, member, unary,
 * binary, invocation and new-array nodes are handled, and any other kind of node yields nothing,
 * so it is treated as a leaf.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Dart.Linq
{
    /// <summary>
    /// Helpers for walking trees of expressions.
    /// </summary>
    public static class  ExpressionUtils
    {
        /// <summary>
        /// Returns the child nodes of an expression
        /// </summary>
        public static IEnumerable<Expression> GetChildren(this Expression exp)
        {
            MethodCallExpression methodCall;
            MemberExpression memberExp;
            UnaryExpression unaryExp;
            BinaryExpression binaryExp;
            InvocationExpression invocationExp;
            NewArrayExpression arrayExp;

            // A lambda yields its parameters before its body.
            if (exp is LambdaExpression) {
                LambdaExpression lambdaExp = (LambdaExpression)exp;
                foreach (ParameterExpression param in lambdaExp.Parameters)
                    yield return param;
                yield return lambdaExp.Body;
            } else if (exp is MethodCallExpression) {
                methodCall = (MethodCallExpression)exp;
                // A static call has a null Object, so only an instance call yields its target,
                // before its arguments.
                if (methodCall.Object != null)
                    yield return methodCall.Object;
                foreach (Expression arg in methodCall.Arguments)
                    yield return arg;
            } else if (exp is MemberExpression) {
                memberExp = (MemberExpression)exp;
                // A static field or property access has no target expression, so nothing is
                // yielded for it.
                if (memberExp.Expression != null)
                    yield return memberExp.Expression;
            } else if (exp is UnaryExpression) {
                unaryExp = (UnaryExpression)exp;
                yield return unaryExp.Operand;
            } else if (exp is BinaryExpression) {
                binaryExp = (BinaryExpression)exp;
                // Left is yielded before Right, which keeps the operand order of the source.
                yield return binaryExp.Left;
                yield return binaryExp.Right;
            } else if (exp is InvocationExpression) {
                invocationExp = (InvocationExpression)exp;
                // The invoked expression comes first, then each argument in order.
                yield return invocationExp.Expression;
                foreach (Expression arg in invocationExp.Arguments)
                    yield return arg;
            } else if(exp is NewArrayExpression) {
                arrayExp = (NewArrayExpression)exp;
                foreach (Expression e in arrayExp.Expressions)
                    yield return e;
            }
        }
    }
}
