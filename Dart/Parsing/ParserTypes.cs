/*
 * ParserContext holds the scope state an expression parser needs: type names, a stack-like list of
 * parameters, and named lambdas and expressions whose names are pushed on a stack so a caller can
 * take a marker and later drop everything added after it. Variable resolves an identifier to a
 * named expression first and then to a parameter. Invoke prefers a named lambda whose parameter
 * types match the arguments exactly; otherwise it asks the OperationLibrary for a static method
 * with that name and signature. ParserInput hands out characters with a putback stack for
 * lookahead, ParserTextInput counts characters read so ParserException.Create can report a
 * position, and Token carries one lexed value with its kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;
using Dart.Opt;

namespace Dart.Parsing
{
	public class ParserContext
	{
		private OperationLibrary library;
		/// <summary>
		/// Maps type names to CLR types. The constructor preloads six names, and AddType rejects a
		/// name that is already present.
		/// </summary>
		protected Dictionary<string, Type> types = new Dictionary<string, Type>();
		/// <summary>
		/// Used as a stack: AddParameters appends and RemoveParameters trims from the end, so
		/// nested scopes must be removed in the reverse order they were added.
		/// </summary>
		protected List<ParameterExpression> parameters = new List<ParameterExpression>();
		protected Dictionary<string, LambdaExpression> lambdas = new Dictionary<string, LambdaExpression>();
		protected Dictionary<string, Expression> expressions = new Dictionary<string, Expression>();
		/// <summary>
		/// Every named lambda or expression pushes its name here in order of adding, so
		/// RemoveToMarker can undo additions newest first.
		/// </summary>
		protected Stack<string> names = new Stack<string>();

		public ParserContext(OperationLibrary library)
		{
			this.library = library;
			AddType("double", typeof(double));
			AddType("int", typeof(int));
			AddType("double2", typeof(Vector2d));
			AddType("string", typeof(string));
			AddType("time", typeof(DateTime));
			AddType("timeSpan", typeof(TimeSpan));

		}

		public void AddType(string name, Type type)
		{
			if (types.ContainsKey(name))
				throw new InvalidOperationException("Type with specified name already exists in ParserContext");
			types.Add(name, type);
		}

		/// <summary>
		/// Uses the short CLR name, so typeof(Vector2d) registers as "Vector2d" alongside the
		/// preloaded "double2". It throws if that name exists.
		/// </summary>
		public void AddType(Type type)
		{
			AddType(type.Name, type);
		}

		public Type LookupType(string name)
		{
			if (types.ContainsKey(name))
				return types[name];
			return null;
		}

		/// <summary>
		/// The choice depends only on the name: "k" gives int, while "x" or any unknown name gives
		/// double.
		/// </summary>
		public Type GetTypeFromVariableName(string name)
		{
			string[] intvariablenames = { "i", "j", "k", "l", "m", "n" };
			if (intvariablenames.Contains(name))
				return typeof(int);
			return typeof(double);
		}

		/// <summary>
		/// Each parameter is checked against those already in scope and those added earlier from
		/// args. On a duplicate it throws, and the parameters added before the duplicate stay in
		/// the list. The returned count is meant for RemoveParameters.
		/// </summary>
		public int AddParameters(List<ParameterExpression> args)
		{
			foreach (ParameterExpression pe in args)
			{
				if (LookupParameter(pe.Name) != null)
					throw new ParserException("Duplicate parameter " + pe.Name);
				parameters.Add(pe);
			}
			return args.Count;
		}

		/// <summary>
		/// Removes the newest count parameters. A count of zero removes nothing, and a count above
		/// the current total throws before anything is removed.
		/// </summary>
		public void RemoveParameters(int count)
		{
			if (parameters.Count < count)
				throw new ArgumentException("Number of parameters to remove is too large!");
			parameters.RemoveRange(parameters.Count - count, count);
		}

		public ParameterExpression LookupParameter(string name)
		{
			return parameters.Find(p => p.Name == name);
		}

		public ParameterExpression[] Parameters
		{
			// Returns a copy, so changing the array does not change the scope.
			get { return parameters.ToArray(); }
		}

		/// <summary>
		/// The marker is simply the current depth of the names stack.
		/// </summary>
		public int GetExpressionNamesMarker()
		{
			return names.Count;
		}

		/// <summary>
		/// Each pop removes the name from lambdas if it is there, otherwise from expressions. A
		/// name added both as a lambda and as an expression is pushed twice: the first pop removes
		/// the lambda and the second removes the expression, whichever was added last.
		/// </summary>
		public void RemoveToMarker(int marker)
		{
			while (names.Count > marker)
			{
				string name = names.Pop();
				if (lambdas.ContainsKey(name))
					lambdas.Remove(name);
				else
					expressions.Remove(name);
			}
		}

		/// <summary>
		/// Only lambdas are checked, so the same name may also exist as a named expression.
		/// </summary>
		public void AddLambdaExpression(string name, LambdaExpression expr)
		{
			if (lambdas.ContainsKey(name))
				throw new ArgumentException("Expression with specified name already exists");
			lambdas.Add(name, expr);
			names.Push(name);
		}

		public void AddNamedExpression(string name, Expression expr)
		{
			if (expressions.ContainsKey(name))
				throw new ArgumentException("Expression with specified name already exists");
			expressions.Add(name, expr);
			names.Push(name);
		}

		/// <summary>
		/// Named expressions shadow parameters of the same name. An unknown identifier throws a
		/// plain Exception, not a ParserException.
		/// </summary>
		public Expression Variable(string ident)
		{
			if (expressions.ContainsKey(ident))
				return expressions[ident];
			ParameterExpression pe;
			pe = LookupParameter(ident);
			if (pe != null)
				return pe;
			throw new Exception("Identifier " + ident + " not found");
		}

		public Expression Invoke(string name, Expression[] args)
		{
			if (lambdas.ContainsKey(name))
			{
				LambdaExpression lex = lambdas[name];
				// The lambda is used only when the argument count and every argument type match
				// exactly. Otherwise control falls through to the library even though a lambda
				// with this name exists.
				if (args.Length == lex.Parameters.Count)
				{
					bool fine = true;
					for (int i = 0; i < args.Length && fine; i++)
						fine = args[i].Type == lex.Parameters[i].Type;
					if (fine)
						return Expression.Invoke(lex, args);
				}
			}

			// Builds the signature for the library lookup. A lambda argument is wrapped as an
			// expression tree type, so a Func<double,double> argument is looked up as
			// Expression<Func<double,double>>.
			Type[] t = new Type[args.Length];
			for (int i = 0; i < t.Length; i++)
				if (args[i] is LambdaExpression)
					t[i] = typeof(Expression<>).MakeGenericType(args[i].Type);
				else
					t[i] = args[i].Type;
			System.Reflection.MethodInfo mi = library.GetMethod(name, t);


			// This overload of Expression.Call takes no instance, so the found method must be
			// static.
			return Expression.Call(mi, args);

		}
	}

	public class ParserException : System.ApplicationException
	{
		public ParserException(string message)
			: base(message)
		{

		}

		public ParserException()
			: base()
		{
		}

		/// <summary>
		/// Example result: "Unexpected token (at char 12)" when the parser knows its position.
		/// </summary>
		public static ParserException Create(Parser p, string message)
		{
			if (p.PositionKnown)
				return new ParserException(String.Format("{0} (at char {1})", message, p.Position));
			else
				return new ParserException(message);
		}
	}

	public abstract class ParserInput
	{
		protected abstract int ReadChar();

		/// <summary>
		/// Characters that were put back come out first, newest first, before any new character is
		/// read.
		/// </summary>
		public int GetChar()
		{
			if (putback.Count > 0)
				return putback.Pop();
			return ReadChar();
		}

		/// <summary>
		/// Several putbacks come back in reverse order, so push them in the reverse of the order
		/// they should be read.
		/// </summary>
		public void PutBack(char ch)
		{
			putback.Push(ch);
		}

		Stack<int> putback = new Stack<int>();
	}

	public class ParserTextInput : ParserInput, IPositionKnown
	{
		System.IO.TextReader reader;
		int position;

		public ParserTextInput(System.IO.TextReader tr)
		{
			reader = tr;
		}

		public ParserTextInput(System.IO.Stream stream)
		{
			reader = new System.IO.StreamReader(stream);
		}

		public ParserTextInput(string s)
		{
			reader = new System.IO.StringReader(s);
		}

		/// <summary>
		/// TextReader.Read returns -1 at the end of input. Only values above zero advance the
		/// position, and a putback does not move it back.
		/// </summary>
		protected override int ReadChar()
		{
			int ch = reader.Read();
			if (ch > 0)
				position++;
			return ch;
		}

		public int Position
		{
			get { return position; }
		}
	}

	public class Token
	{
		private string text;
		private int integerValue;
		private double doubleValue;
		private DateTime dateTime;
		private TimeSpan timeSpan;
		private TokenType type;

		public Token(int i)
		{
			text = i.ToString();
			integerValue = i;
			doubleValue = 0;
			type = TokenType.Integer;
		}

		public Token(double d)
		{
			// The invariant culture keeps '.' as the separator, so 2.5 becomes "2.5".
			text = d.ToString(CultureInfo.InvariantCulture);
			integerValue = 0;
			doubleValue = d;
			type = TokenType.Double;
		}

		public Token(DateTime dateTime)
		{
			// Text uses the current culture's format. DoubleValue holds the full tick count, and
			// IntegerValue is that count cast to int.
			text = dateTime.ToString();
			integerValue = (int)dateTime.Ticks;
			doubleValue = dateTime.Ticks;
			this.dateTime = dateTime;
			type = TokenType.DateTime;
		}

		public Token(TimeSpan timeSpan)
		{
			text = timeSpan.ToString();
			integerValue = (int)timeSpan.Ticks;
			doubleValue = timeSpan.Ticks;
			this.timeSpan = timeSpan;
			type = TokenType.TimeSpan;
		}

		/// <summary>
		/// For symbol and name tokens both numeric values are zero, and DateTime and TimeSpan keep
		/// their defaults.
		/// </summary>
		public Token(TokenType type, string text)
		{
			this.text = text;
			this.type = type;
			integerValue = 0;
			doubleValue = 0;
		}

		public Token(TokenType type, char ch)
		{
			this.text = ch.ToString();
			this.type = type;
			integerValue = 0;
			doubleValue = 0;
		}

		public string Text
		{
			get { return text; }
		}

		public int IntegerValue
		{
			get { return integerValue; }
		}

		public double DoubleValue
		{
			get { return doubleValue; }
		}

		public DateTime DateTime
		{
			get { return dateTime; }
		}

		public TimeSpan TimeSpan
		{
			get { return timeSpan; }
		}

		public TokenType Type
		{
			get { return type; }
		}
	}
}
