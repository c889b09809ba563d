/*
 * Merges a method call with a nested call among its arguments: the pair of methods is looked up in
 * a MergeTable, and the outer call is replaced by one call to the returned method. The inner
 * call's arguments take the place of that argument. Arguments are tried left to right and the
 * first successful merge wins.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Dart.Optimization
{
    /// <summary>
    /// Создается для оптимизации алгоритмов
    /// </summary>
    public class MergeVisitor : IVisitor
    {
        private MergeTable table;

        public MergeVisitor(MergeTable table)
        {
            this.table = table;
        }

        public Expression Visit(Expression node)
        {
            if (node is MethodCallExpression)
            {
                MethodCallExpression methodCall = (MethodCallExpression)node;
                MethodInfo info = methodCall.Method;
                for (int i = 0; i < methodCall.Arguments.Count; i++)
                {
                    Expression argument = methodCall.Arguments[i];
                    if (argument is MethodCallExpression)
                    {
                        MethodCallExpression argumentCall = (MethodCallExpression)argument;
                        MethodInfo argumentInfo = argumentCall.Method;

                        try
                        {
                            MethodInfo mergeMethod = table.GetOptimizationForPair(info, argumentInfo);

                            // Size is the outer count minus the replaced argument plus the inner
                            // count; f(a, g(x, y), b) gives 3-1+2=4 slots for merged(a, x, y, b).
                            Expression[] args = new Expression[methodCall.Arguments.Count - 1 + argumentCall.Arguments.Count];
                            int index = 0;
                            for (; index < i; index++)
                            {
                                args[index] = methodCall.Arguments[index];
                            }
                            for (int j = 0; j < argumentCall.Arguments.Count; j++)
                            {
                                args[index] = argumentCall.Arguments[j];
                                index++;
                            }
                            // k resumes the outer arguments right after the replaced one.
                            int k = i + 1;
                            while (index < args.Length)
                            {
                                args[index] = methodCall.Arguments[k];
                                index++;
                                k++;
                            }

                            return Expression.Call(mergeMethod, args);
                        }
                        catch (Exception)
                        {
                            // Any exception, including one from the table lookup, moves on to the
                            // next argument.
                            continue;
                        }
                    }
                }
            }
            // Non-call nodes, and calls with no mergeable argument, are returned unchanged.
            return node;
        }
    }
}
