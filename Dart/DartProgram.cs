using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dart.Linq;

namespace Dart
{
    /// <summary>
    /// State of a program made of expression sequences
    /// </summary>
    public class DartProgram
    {
        private IList<Expression> sequence;
        private IList<object> values;

        public DartProgram(IList<Expression> sequence,IList<object> values)
        {
            this.sequence = sequence;
            this.values = values;
        }

        /// <summary>
        /// Creates a one-operation program from the expression
        /// </summary>
        /// <param name="expression"></param>
        public DartProgram(Expression expression)
        {
            this.sequence = new List<Expression>();
            this.sequence.Add(expression);
            this.values = new List<Object>();
            this.values.Add(null);
        }

        /// <summary>
        /// Get all sequences within program. They are expressions to be evaluated
        /// one by one. The first one is the main sequence.
        /// </summary>
        public IEnumerable<Expression> Sequences()
        {
            foreach (Expression e in this.sequence)
                yield return e;
        }

        /// <summary>
        /// Return type main sequence
        /// </summary>
        public Type InferredType
        {
            get
            {
                if (this.sequence[0].NodeType == ExpressionType.Lambda)
                    return ((LambdaExpression)sequence[0]).Body.Type;
                else
                    return sequence[0].Type;
            }
        }

        /// <summary>
        /// Evalute the main sequence expression within the program and
        /// return value.
        /// </summary>
        public object Evaluate()
        {
            int i = sequence.Count;
            while (--i >= 0)
            {
                this.values[i] = Evaluate(sequence[i]);
            }
            return values[0];
        }

        /// <summary>
        /// Evaluate one expression node the delegate
        /// </summary>
        private object Evaluate(Expression exp)
        {
            LambdaExpression lambdaExp;
            if (exp.NodeType == ExpressionType.Lambda)
            {
                lambdaExp = (LambdaExpression)exp;
            }
            else
            {
                lambdaExp = Expression.Lambda(exp, new ParameterExpression[] { });
            }
            Delegate del = lambdaExp.Compile();
            return del.DynamicInvoke();
        }
    }
}
