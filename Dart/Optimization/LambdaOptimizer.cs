/*
 * Rewrites an expression tree so that subtrees marked independent in the shared metadata are
 * lifted out and replaced by calls that read a stored value. Sequence holds the rewritten root at
 * index 0, followed by each lifted subtree. Values has one slot per Sequence entry, and every slot
 * starts as null. A stub is a call to this.GetValue<T>(i) on the optimizer itself, so the
 * rewritten root reads Values[i] when it runs. Visit walks the tree and GetStub lifts subtrees;
 * the two call each other recursively and both append to the same two lists.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Reflection;
using Dart.Linq;

namespace Dart.Optimization
{
    /// <summary>
    /// Provides methods for optimizing an expression;
    /// stubs independent nodes
    /// </summary>
    public class LambdaOptimizer
    {
        private Expression expression;

        /// <summary>
        /// sequence and objects are parallel lists: an index i names both a lifted expression and
        /// the slot that GetValue reads for it.
        /// </summary>
        private List<Expression> sequence;
        private List<object> objects;

        /// <summary>
        /// Built once, from the constructor's expression. Visit only looks up original nodes in it,
        /// never rebuilt ones, which is why each branch checks the child it took from the original
        /// node.
        /// </summary>
        private ExpressionMetadata<ExpressionNodeExtension> metadata;

        /// <summary>
        /// Optimizer constructor
        /// </summary>
        /// <param name="expression">Expression</param>
        public LambdaOptimizer(Expression expression)
        {
            this.expression = expression;
            sequence = new List<Expression>();
            objects = new List<object>();
            metadata = ExpressionOptimizer.MakeMetadata(expression);
        }

        /// <summary>
        /// Expression sequence (first expression is optimized lambda)
        /// </summary>
        public List<Expression> Sequence
        {
            get { return sequence; }
        }

        /// <summary>
        /// Expression values
        /// </summary>
        public List<object> Values
        {
            get { return objects; }
        }

        /// <summary>
        /// Optimize an expression
        /// </summary>
        /// <returns>True or false</returns>
        public bool Optimize()
        {
            // Slot 0 is reserved for the root before any stubbing, so the first lifted subtree
            // gets index 1. A second call would append another root instead of reusing slot 0.
            sequence.Add(expression);
            objects.Add(null);

            Expression expr = expression;

            bool modified = Visit(expression, out expr);

            // If nothing was lifted or rebuilt, slot 0 keeps the original expression.
            if (modified)
                sequence[0] = expr;

            return modified;
        }

        /// <summary>
        /// Visit
        /// </summary>
        private bool Visit(Expression node, out Expression ne)
        {
            // Returns true and a rebuilt node in ne when anything beneath node was stubbed;
            // otherwise it returns false with ne set to node. For a dependent node, each
            // independent child is replaced by a stub. A dependent child is visited recursively.
            // For example, if in x => x * (a + b) only (a + b) is marked independent, the result
            // is x => x * GetValue<T>(1) and Sequence[1] holds a + b.
            ExpressionNodeExtension ex = metadata[node];
            Expression stub;

            if (!ex.IsIndependent)
            {
                // Lambda, member and unary nodes whose child is dependent fall out of this block
                // into the generic walk below, which visits that child.
                if (node is LambdaExpression)
                {
                    LambdaExpression exp = (LambdaExpression)node;
                    Expression body = exp.Body;
                    if (metadata[body].IsIndependent)
                    {
                        stub = GetStub(body);
                        ne = Expression.Lambda(exp.Type, stub, exp.Parameters.ToArray());
                        return true;
                    }
                }
                else if (node is MethodCallExpression)
                {
                    MethodCallExpression exp = (MethodCallExpression)node;
                    Expression[] args = new Expression[exp.Arguments.Count];
                    int i = 0; bool mod = false;

                    foreach (Expression p in exp.Arguments)
                    {
                        if (metadata[p].IsIndependent)
                        {
                            mod = true;
                            args[i++] = GetStub(p);
                        }
                        else
                            mod = Visit(p, out args[i++]) || mod;
                    }

                    if (mod)
                    {
                        // Only the arguments are stubbed or visited; the instance the method is
                        // called on is kept as is.
                        ne = Expression.Call(exp.Object, exp.Method, args);
                        return true;
                    }
                    else
                    {
                        ne = node;
                        return false;
                    }
                }
                else if (node is MemberExpression)
                {
                    MemberExpression exp = (MemberExpression)node;
                    Expression child = exp.Expression;
                    if (metadata[child].IsIndependent)
                    {
                        stub = GetStub(child);
                        ne = Expression.MakeMemberAccess(stub, exp.Member);
                        return true;
                    }
                }
                else if (node is UnaryExpression)
                {
                    UnaryExpression exp = (UnaryExpression)node;
                    Expression child = exp.Operand;
                    if (metadata[child].IsIndependent)
                    {
                        stub = GetStub(child);
                        ne = Expression.MakeUnary(exp.NodeType, stub, exp.Type, exp.Method);
                        return true;
                    }
                }
                else if (node is BinaryExpression)
                {
                    BinaryExpression exp = (BinaryExpression)node;
                    Expression left = exp.Left, right = exp.Right;
                    bool mod = false;

                    // Left is handled before right, so in a + b with both sides independent, a
                    // gets the lower stub index.
                    if (metadata[left].IsIndependent)
                    {
                        mod = true;
                        left = GetStub(left);
                    }
                    else
                        mod = Visit(left, out left) || mod;

                    if (metadata[right].IsIndependent)
                    {
                        mod = true;
                        right = GetStub(right);
                    }
                    else
                        mod = Visit(right, out right) || mod;


                    if (mod)
                    {
                        ne = Expression.MakeBinary(exp.NodeType, left, right, exp.IsLiftedToNull, exp.Method);
                        return true;
                    }
                    else
                    {
                        ne = node;
                        return false;
                    }
                }
                else if (node is InvocationExpression)
                {
                    InvocationExpression exp = (InvocationExpression)node;
                    bool mod = false;

                    Expression child = exp.Expression;
                    // The invoked expression is processed before the arguments, so it gets its
                    // stub index first.
                    if (metadata[child].IsIndependent)
                    {
                        mod = true;
                        child = GetStub(child);
                    }
                    else
                        mod = Visit(child, out child) || mod;

                    Expression[] args = new Expression[exp.Arguments.Count];
                    int i = 0;
                    foreach (Expression p in exp.Arguments)
                    {
                        if (metadata[p].IsIndependent)
                        {
                            mod = true;
                            args[i++] = GetStub(p);
                        }
                        else
                            mod = Visit(p, out args[i++]) || mod;
                    }

                    if (mod)
                    {
                        ne = Expression.Invoke(child, args);
                        return true;
                    }
                    else
                    {
                        ne = node;
                        return false;
                    }
                }
                else if (node is NewArrayExpression)
                {
                    NewArrayExpression exp = (NewArrayExpression)node;

                    // Both branches return the array unchanged, so the elements of a dependent
                    // array creation are neither stubbed nor visited.
                    if (exp.Expressions.Count == 0)
                    {
                        ne = exp;
                        return false;
                    }

                    ne = exp;
                    return false;
                }
            }

            // Reached for independent nodes, such as a subtree GetStub is lifting, and for
            // dependent nodes not handled above. Children are only visited here, never stubbed
            // directly, and the node is rebuilt only if some child changed.
            if (node is LambdaExpression)
            {
                LambdaExpression exp = (LambdaExpression)node;

                if (Visit(exp.Body, out Expression body))
                {
                    ParameterExpression[] args = exp.Parameters.ToArray();
                    ne = Expression.Lambda(exp.Type, body, args);
                    return true;
                }
            }
            else if (node is MethodCallExpression)
            {
                MethodCallExpression exp = (MethodCallExpression)node;
                Expression[] args = new Expression[exp.Arguments.Count];
                int i = 0; bool mod = false;

                foreach (Expression p in exp.Arguments)
                    mod = Visit(p, out args[i++]) || mod;

                if (mod)
                {
                    ne = Expression.Call(exp.Object, exp.Method, args);
                    return true;
                }
            }
            else if (node is MemberExpression)
            {
                MemberExpression exp = (MemberExpression)node;
                // Static member access has no instance expression, so there is nothing to visit.
                if (exp.Expression != null && Visit(exp.Expression, out Expression child))
                {
                    ne = Expression.MakeMemberAccess(child, exp.Member);
                    return true;
                }
            }
            else if (node is UnaryExpression)
            {
                UnaryExpression exp = (UnaryExpression)node;
                if (Visit(exp.Operand, out Expression child))
                {
                    ne = Expression.MakeUnary(exp.NodeType, child, exp.Type, exp.Method);
                    return true;
                }
            }
            else if (node is BinaryExpression)
            {
                BinaryExpression exp = (BinaryExpression)node;
                bool mod = false;

                // The right side is visited even when the left changed, so stubs on both sides are
                // collected in one pass.
                mod = Visit(exp.Left, out Expression left);
                mod = Visit(exp.Right, out Expression right) || mod;

                if (mod)
                {
                    ne = Expression.MakeBinary(exp.NodeType, left, right, exp.IsLiftedToNull, exp.Method);
                    return true;
                }
            }
            else if (node is InvocationExpression)
            {
                InvocationExpression exp = (InvocationExpression)node;
                bool mod = false;

                mod = Visit(exp.Expression, out Expression child);

                Expression[] args = new Expression[exp.Arguments.Count];
                int i = 0;
                foreach (Expression p in exp.Arguments)
                    mod = Visit(p, out args[i++]) || mod;

                if (mod)
                {
                    ne = Expression.Invoke(child, args);
                    return true;
                }
            }
            else if (node is NewArrayExpression)
            {
                NewArrayExpression exp = (NewArrayExpression)node;

                if (exp.Expressions.Count == 0)
                {
                    ne = exp;
                    return false;
                }

                Expression[] args = new Expression[exp.Expressions.Count];
                int i = 0;

                bool mod = false;
                foreach (Expression p in exp.Expressions)
                    mod = Visit(p, out args[i++]) || mod;

                if (mod)
                {
                    // The array is rebuilt with the same node type: an initializer keeps its
                    // elements, while a bounds array treats the rewritten values as its dimension
                    // sizes.
                    if (exp.NodeType == ExpressionType.NewArrayInit)
                        ne = Expression.NewArrayInit(exp.Type.GetElementType(), args);
                    else
                        ne = Expression.NewArrayBounds(exp.Type.GetElementType(), args);
                    return true;
                }
            }

            ne = node;
            return false;
        }

        /// <summary>
        /// Constants and assignments are returned as they are, without a slot. Any other subtree
        /// gets the next index, its visited form stored in Sequence at that index, and a typed
        /// GetValue call in its place.
        /// </summary>
        private Expression GetStub(Expression exp)
        {
            // dont stub constants:
            if (exp.NodeType == ExpressionType.Constant)
                return exp;

            if (exp.NodeType == ExpressionType.Assign)
                return exp;

            Expression expression;

            // The slot is reserved before Visit runs, so this subtree keeps index count even if
            // Visit adds more entries after it.
            int count = sequence.Count;
            sequence.Add(null);
            objects.Add(null);

            Visit(exp, out expression);
            sequence[count] = expression;

            // The constant embeds this optimizer in the rewritten tree, so the stub reads the
            // objects list at the time the expression is evaluated, not when it is built.
            ConstantExpression self = Expression.Constant(this, GetType());
            // The lookup is by name, so a second public method named GetValue would make GetMethod
            // throw an ambiguous match error. The generic type argument is the stubbed subtree's
            // static type.
            MethodInfo method = GetType().GetMethod("GetValue").MakeGenericMethod(new Type[] { exp.Type });
            expression = Expression.Call(self, method, Expression.Constant(count));
            return expression;
        }

        /// <summary>
        /// Has the same shape as GetValue&lt;T&gt;, taking a slot index and returning a typed
        /// value.
        /// </summary>
        public delegate T GetValueDelegate<T>(int id);

        public T GetValue<T>(int id)
        {
            // Casts the stored slot value to T. A slot that is still null yields null for
            // reference types.
            return (T)objects[id];
        }
    }
}
