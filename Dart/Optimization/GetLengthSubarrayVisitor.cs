/*
 * Rewrites getlength applied to a subarray call into a call that receives one of the subarray's
 * int[] arguments. Both method names match case-insensitively, and any mismatch returns the node
 * unchanged.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Dart.Opt;
using Dart.Linq;

namespace Dart.Optimization
{
	public class GetLengthSubarrayVisitor : IVisitor
	{
		public Expression Visit(Expression node)
		{

			if (node is MethodCallExpression == false)
				return node;
			MethodCallExpression me = (MethodCallExpression)node;
			MethodInfo m = me.Method;
			if (String.Compare(m.Name, "getlength", true) != 0)
				return node;
			Expression x = me.Arguments[0];
			if (x is MethodCallExpression == false)
				return node;
			MethodCallExpression mex = x as MethodCallExpression;
			MethodInfo mx = mex.Method;
			if (String.Compare(mx.Name, "subarray", true) != 0)
				return node;

			Expression arr = null;
			if (me.Arguments.Count == 1)
			{
				arr = FindIndexArray(mex.Arguments, 0);
			}
			else if (me.Arguments.Count == 2)
			{
				// With two arguments the second must be an int constant giving the rank. With one
				// argument rank 0 is used, and any other argument count leaves the node unchanged.
				Expression o = me.Arguments[1];
				if (o is ConstantExpression == false)
					return node;
				ConstantExpression ex = o as ConstantExpression;
				if (ex.Type != typeof(int))
					return node;
				int rank = (int)ex.Value;
				arr = FindIndexArray(mex.Arguments, rank);
				if (arr == null)
					return node;
			}
			if (arr == null)
				return node;

			// The first one-parameter method of GenericGetLength is made generic over int.
			// MakeGenericMethod throws if that method is not generic.
			MethodInfo[] mis = typeof(GenericGetLength).GetMethods();
			for (int i = 0; i < mis.Length; i++)
			{
				if (mis[i].GetParameters().Length == 1)
				{
					MethodInfo m2 = mis[i].MakeGenericMethod(typeof(int));
                    return Expression.Call(m2, arr);
				}
			}

			return node;
		}

		/// <summary>
		/// Skips the first argument and counts only int[] arguments. In subarray(a, 3, i0, i1),
		/// rank 1 selects i1 and the int 3 is not counted.
		/// </summary>
		Expression FindIndexArray(System.Collections.ObjectModel.ReadOnlyCollection<Expression> args, int n)
		{
			bool first = true;
			foreach (Expression x in args)
			{
				if (first)
					first = false;
				else
					if (x.Type == typeof(int[]))
					{
						if (n-- == 0)
							return x;
					}
			}
			return null;
		}
	}
}
