/*
 * Parses source text by recursive descent into LINQ expression trees and can compile and run the
 * result. ParseExpression makes a new Parser over the text, reads any leading def definitions,
 * then parses one expression through ParseWith, ParseAndOr, ParseComparison, ParsePlusMinus,
 * ParseMulDiv, ParseMemberAccess and ParsePrimary, with each level calling the next for its
 * operands. Definitions and lambda parameters live in the shared ParserContext: they are added
 * before the code that uses them is parsed and removed after it. Lambdas are detected
 * speculatively, by stacking the consumed tokens and handing them back when no => follows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Linq.Expressions;

namespace Dart.Parsing
{
    /// <summary>
    /// Синтаксически анализирует выражения, написвнные на fullif-е. Позволяет выполнить полученное выражение.
    /// Синтаксический анализ реализован с помощью рекурсивного спуска.
    /// </summary>
	public class DartParser
    {
        /// <summary>
        /// Made once per instance, so definitions added by def remain for later ParseExpression
        /// calls; with blocks and lambda parameters remove their own entries when they are done.
        /// </summary>
        private ParserContext context;
        
        private Parser parser;

        public DartParser(OperationLibrary library)
        {
            this.context = new ParserContext(library);
        }

        /// <summary>
        /// The parsed lambda has no parameters, so it is invoked with no arguments; the inferred
        /// body type and the value are printed before the value is returned.
        /// </summary>
        public object Evaluate(string expression)
        {
            LambdaExpression lambda = ParseExpression(expression);
            Delegate d = lambda.Compile();
            Console.WriteLine("Type inferred from expression: {0}", lambda.Body.Type);
            object evaluationResult = d.DynamicInvoke();
            DumpObject(evaluationResult);
            return evaluationResult;
        }

        /// <summary>
        /// Each def is followed by exactly one definition, and the loop ends at the first token
        /// that is not def, which is where the main expression begins.
        /// </summary>
        public void ParseDefs()
        {
            while (parser.MatchKeyword("def"))
            {
                parser.MoveNext();

                ParseDefinition();
    
            }
        }

        /// <summary>
        /// Reads either name(params) = body, which is stored as a lambda under name, or name =
        /// expr, which is stored as a named expression; the current token must be the name.
        /// </summary>
        private void ParseDefinition()
        {
            if (parser.TokenType != TokenType.Ident)
                throw SyntaxErrorException.Create(parser, "Identifier expected");

            string name = parser.TokenText;

            
            if (parser.MoveNext() == TokenType.Delimiter && parser.TokenText == "(")
            {
                // Определение функции
                // Это либо вызов функции по типу FIB (<список имён>)
                parser.MoveNext();
                
                List<ParameterExpression> parameters = TryParseParametersDeclaration(null);

                if (parameters == null)
                {
                    throw SyntaxErrorException.Create(parser, "Parameter list expected");
                }

                if (!parser.MatchDelimiter("="))
                    // Нужен токен = выполняет проверку
                    throw SyntaxErrorException.Create(parser, "expecting equal sign");

                parser.MoveNext();

                // The parameters must be in the context while the body is parsed so that their
                // names resolve to these ParameterExpression objects, and they are removed by
                // count straight after.
                context.AddParameters(parameters);

                Expression body = ParseWith();
                context.RemoveParameters(parameters.Count);

                // For def sq(int x) = x*x this stores a one-argument lambda under sq.
                context.AddLambdaExpression(name, Expression.Lambda(body, parameters.ToArray()));
            }
            else if (parser.MatchDelimiter("="))
            {
                parser.MoveNext();

                Expression operationCall = ParseWith();

                context.AddNamedExpression(name, operationCall);
            }
            else
            {
                throw SyntaxErrorException.Create(parser, "function definition has mistakes");
            }
        }
        

        /// <summary>
        /// Распечатывает объект, передаваемый алгоритму как параметр
        /// </summary>
        /// <param name="obj">Объект</param>
        public void DumpObject(object obj)
        {
            // Prints ints and doubles with a type label, a one-dimensional array on one line, and
            // a two-dimensional array one row per line. Arrays of higher rank print nothing, and
            // any other value goes through WriteLine's formatting.
            if (obj is int)
            {
                Console.WriteLine("int: {0}", obj);
            }else
                if (obj is double)
                {
                    Console.WriteLine("double: {0}", obj);
                }
                else
                    if (obj is Array)
                    {
                        Array arr = (Array)obj;

                        if (arr.Rank == 1)
                        {
                            for (int i = 0; i < arr.Length; i++)
                            {
                                Console.Write("{0} ", arr.GetValue(i));
                            }
                            Console.WriteLine();
                        }
                        else
                            if (arr.Rank == 2)
                            {
                                for (int i = 0; i < arr.GetLength(0); i++)
                                {
                                    for (int j = 0; j < arr.GetLength(1); j++)
                                    {
                                        Console.Write("{0} ", arr.GetValue(i, j));
                                    }
                                    Console.WriteLine();
                                }
                            }
                    }
                    else
                    {
                        Console.WriteLine("{0}", obj);
                    }
        }

        /// <summary>
        /// Blank or whitespace-only input returns a lambda that yields an empty string, without
        /// creating a Parser.
        /// </summary>
        public LambdaExpression ParseExpression(String s)
        {
            if (s.Trim() == "")
            {
                return Expression.Lambda(Expression.Constant(""));
            }
            parser = new Parser(new StringReader(s));
            parser.MoveNext();


            ParseDefs();

            return Expression.Lambda(ParseWith());
        }

        /// <summary>
        /// This typed variant reads no def definitions, and Expression.Lambda&lt;Func&lt;T&gt;&gt;
        /// throws ArgumentException when the body's type is not T.
        /// </summary>
        private Expression<Func<T>> ParseExpression<T>(String s)
        {
            parser = new Parser(new StringReader(s));
            parser.MoveNext();

            Expression body = ParseWith();

            return Expression.Lambda<Func<T>>(body);
        }

        /// <summary>
        /// Parses with a = e1, b = e2 body, where the definitions are visible only while body is
        /// parsed. The marker saved before them lets RemoveToMarker drop exactly the names this
        /// block added. Because body is itself parsed by ParseWith, blocks can nest, and the inner
        /// block's names are removed first.
        /// </summary>
        private Expression ParseWith()
        {
            if (parser.MatchKeyword("with"))
            {
                int markerValue = context.GetExpressionNamesMarker();
                do
                {
                    parser.MoveNext();
                    ParseDefinition();
                } while (parser.MatchDelimiter(","));

                Expression body = ParseWith();

                context.RemoveToMarker(markerValue);

                return body;
            }
            else
            {
                return ParseAndOr();
            }
        }

        /// <summary>
        /// &amp;&amp; and || share one precedence level and associate to the left, so a || b
        /// &amp;&amp; c becomes (a || b) &amp;&amp; c. Both build short-circuit nodes, so the right
        /// side is evaluated only when it is needed.
        /// </summary>
        private Expression ParseAndOr()
        {
            Expression left = ParseComparison();

            while (parser.MatchOperator("&&") || parser.MatchOperator("||")) 
            {
                string op = parser.TokenText;
                parser.MoveNext();
                
                Expression right = ParseComparison();

                // No conversion is tried here, so a non-bool operand gives a syntax error rather
                // than an exception from the expression factory.
                if (left.Type != typeof(bool) || right.Type != typeof(bool))
                {
                    throw SyntaxErrorException.Create(parser,"expect for booleans");
                }

                if (op == "&&")
                {
                    left = Expression.AndAlso(left, right);
                }
                else if (op == "||")
                {
                    left = Expression.OrElse(left, right);
                }
            }
            return left;
        }

        /// <summary>
        /// Comparisons bind tighter than &amp;&amp; and || and looser than + and -, so a + 1 &gt; b
        /// parses as (a + 1) &gt; b. Operands are widened by ConvertBinaryArgs first, so 1 &lt; 2.5
        /// compares doubles.
        /// </summary>
        private Expression ParseComparison()
        {
            Expression left = ParsePlusMinus(parser);

            while (parser.MatchOperator("==") || parser.MatchOperator(">") ||
                    parser.MatchOperator("<") || parser.MatchOperator(">=") ||
                    parser.MatchOperator("<=") || parser.MatchOperator("!="))
            {
                string op = parser.TokenText;

                parser.MoveNext();

                Expression right = ParsePlusMinus(parser);

                ConvertBinaryArgs(ref left, ref right);


                if (op == "==")
                {
                    left = Expression.Equal(left, right);
                }
                else
                    if (op == ">")
                    {
                        left = Expression.GreaterThan(left, right);
                    }
                    else if (op == "<")
                    {
                        left = Expression.LessThan(left, right);
                    }
                    else if (op == ">=")
                    {
                        left = Expression.GreaterThanOrEqual(left, right);
                    }
                    else if (op == "<=")
                    {
                        left = Expression.LessThanOrEqual(left, right);
                    }
                    else if (op == "!=")
                    {
                        left = Expression.NotEqual(left, right);
                    }


            }
            return left;
        }

        /// <summary>
        /// Widens an int operand to double when the other operand is double, in either order: 1 +
        /// 2.5 converts the left side and adds doubles to give 3.5. Two ints are left alone, so 7 /
        /// 2 stays integer division and gives 3. Any other pair of types is passed through
        /// unchanged, and the Expression factory then decides whether the operator exists.
        /// </summary>
        private void ConvertBinaryArgs(ref Expression left, ref Expression right)
        {
            if (left.Type == typeof(double) && right.Type == typeof(int))
            {
                right = Expression.Convert(right, typeof(double));
            }
            else
                if (left.Type == typeof(int) && right.Type == typeof(double))
                {
                    left = Expression.Convert(left, typeof(double));
                }
        }


        /// <summary>
        /// Left-associative: 5 - 2 - 1 builds (5 - 2) - 1 = 2, because each new right operand is
        /// combined with everything read so far.
        /// </summary>
        private Expression ParsePlusMinus(Parser parser)
        {
            Expression left = ParseMulDiv(parser);

            while (parser.MatchOperator("+") || parser.MatchOperator("-"))
            {
                bool plus = parser.TokenText == "+";
                parser.MoveNext();
                Expression right = ParseMulDiv(parser);

                ConvertBinaryArgs(ref left, ref right);


                if (plus)
                {
                    left = Expression.Add(left, right);
                }
                else
                {
                    left = Expression.Subtract(left, right);
                }
            }
            return left;
        }

        private Expression ParseMulDiv(Parser parser)
        {
            Expression left = ParseMemberAccess();
            // * and / are matched as delimiter tokens, while + and - are matched as operators.
            // This level also associates to the left, so 8 / 2 * 2 gives 8.
            while (parser.MatchDelimiter("*") || parser.MatchDelimiter("/"))
            {
                bool mul = parser.TokenText == "*";
                parser.MoveNext();
                Expression right = ParseMemberAccess();

                ConvertBinaryArgs(ref left, ref right);


                if (mul)
                {
                    left = Expression.Multiply(left, right);
                }
                else
                {
                    left = Expression.Divide(left, right);
                }
            }
            return left;
        }

        /// <summary>
        /// Applies .name suffixes from left to right to a primary; for example, v.x on a Vector2d
        /// reads field x. A name followed by ( is rejected, because only fields and properties can
        /// be reached.
        /// </summary>
        private Expression ParseMemberAccess()
        {
            Expression e = ParsePrimary();
            while (parser.MatchDelimiter("."))
            {
                if (parser.MoveNext() != TokenType.Ident)
                    throw SyntaxErrorException.Create(parser, "Method or field name expected");

                string name = parser.TokenText;

                if (parser.MoveNext() == TokenType.Delimiter && parser.TokenText == "(")
                {
                    throw ParserException.Create(parser, "Method calls are not supported");
                }
                else
                {
                    e = Expression.PropertyOrField(e, name);
                }
            }
            return e;
        }

        private Expression ParsePrimary()
        {
            // Every exception thrown while a primary is read, including syntax errors from a
            // nested parenthesized expression, is wrapped in a new SyntaxErrorException that
            // carries the original as its inner exception. A token that matches no case falls
            // through to unexpected token.
            try
            {
                if (parser.TokenType == TokenType.Integer)
                {
                    Expression e = Expression.Constant(parser.IntegerValue);
                    parser.MoveNext();
                    return e;
                }

                if (parser.TokenType == TokenType.Double)
                {
                    Expression e = Expression.Constant(parser.DoubleValue);
                    parser.MoveNext();
                    return e;
                }

                if (parser.TokenType == TokenType.String2)
                {
                    Expression e = Expression.Constant(parser.TokenText);
                    parser.MoveNext();
                    return e;
                }

                if (parser.TokenType == TokenType.DateTime)
                {
                    Expression e = Expression.Constant(parser.CurrentToken.DateTime);
                    parser.MoveNext();
                    return e;
                }

                if (parser.TokenType == TokenType.TimeSpan)
                {
                    Expression e = Expression.Constant(parser.CurrentToken.TimeSpan);
                    parser.MoveNext();
                    return e;
                }

                // ( can open a lambda such as (int a, int b) => a + b, or a parenthesized
                // expression. The lambda attempt comes first; when it fails, its tokens are handed
                // back and ( is current again, so the next MoveNext skips it.
                if (parser.MatchDelimiter("(")) // Проверяет является ли метод оператором или теперь уже является лямбдой
                {

                    List<ParameterExpression> parameters = TryParseLambdaExpressionArgs(parser);
                    if (parameters != null) // Если успешно распарсил LambdaExpression то парсим ее
                    {
                        return ParseLambdaExpression(parser, parameters);
                    }

                    parser.MoveNext();
                    // Inside parentheses the full && and || level is available, which is how
                    // comparisons get into argument lists and array literals.
                    Expression e = ParseAndOr();


                    if (parser.TokenType != TokenType.Delimiter || parser.TokenText != ")")
                        throw SyntaxErrorException.Create(parser, "missing closing brace");

                    parser.MoveNext();

                    return e;
                }

                // An identifier can start a one-parameter lambda such as int x => x * 2, a call
                // name(args) or a variable reference, and these are tried in that order.
                if (parser.TokenType == TokenType.Ident)
                {
                    List<ParameterExpression> args = TryParseLambdaExpressionArgs(parser);
                    if (args != null)
                    {
                        return ParseLambdaExpression(parser, args);
                    }

                    string ident = parser.TokenText;

                    if (parser.MoveNext() == TokenType.Delimiter && parser.TokenText == "(")
                    {
                        List<Expression> exprs = ParseArgs(parser);

                        return context.Invoke(ident, exprs.ToArray());
                    }
                    return context.Variable(ident);
                }

                if (parser.MatchDelimiter("{"))
                {
                    return ParseInlineArray();
                }
            }
            catch (Exception e)
            {
                throw SyntaxErrorException.Create(parser, "cannot parse primary token", e);
            }

            throw SyntaxErrorException.Create(parser, "unexpected token");
        }

        /// <summary>
        /// Items are parsed at the + and - level and must all have exactly the same type: {1, 2} is
        /// an int[], while {1, 2.5} is rejected because no widening is done here. For {}, itemType
        /// stays null, NewArrayInit throws, and ParsePrimary reports that as a syntax error.
        /// </summary>
        private Expression ParseInlineArray()
        {
            List<Expression> exprs = ParseSequence("}");
            Type itemType = null;
            foreach (Expression e in exprs)
            {
                if (itemType == null)
                {
                    itemType = e.Type;
                }
                else
                    if (itemType != e.Type)
                    {
                        throw ParserException.Create(parser, "All items of array should have same type");
                    }
            }

            return Expression.NewArrayInit(itemType, exprs);
        }

        /// <summary>
        /// The parameters are in the context only while the body is parsed, and they are then
        /// removed by the count AddParameters returned. The body is read at the &amp;&amp; and ||
        /// level, so in f(x =&gt; x + 1, 2) it stops at the comma. Expression.Lambda infers the
        /// delegate type from the parameter and body types.
        /// </summary>
        private Expression ParseLambdaExpression(Parser parser, List<ParameterExpression> args)
        {
            int count = context.AddParameters(args);


            Expression body = ParseAndOr();


            Expression lambda = Expression.Lambda(body, args.ToArray());

            context.RemoveParameters(count);


            return lambda;
        }


        /// <summary>
        /// Reads one parameter declaration. A known type name may be followed by [] or [,] and must
        /// then be followed by the parameter name; an unknown name is itself the parameter name,
        /// and its type comes from the context. When tokens is given, every consumed token is
        /// pushed onto it so that a caller can hand them back. A null result means the text is not
        /// a declaration.
        /// </summary>
        private ParameterExpression TryParseParameterDeclaration(Stack<Token> tokens)
        {
            ParameterExpression parameter;
            Type type = context.LookupType(parser.TokenText); // Ищем тип по имени. Если не найден, устанавливаем переменной type null
            if (type == null)
            {
                parameter = Expression.Parameter(context.GetTypeFromVariableName(parser.TokenText), parser.TokenText);
            }
            else
            {
                if (tokens != null)
                {
                    tokens.Push(parser.CurrentToken);
                }

                if (parser.MoveNext() == TokenType.Delimiter && parser.TokenText == "[")
                {
                    // Counts the slots between the brackets: [] gives 1 and [,] gives 2, because
                    // each comma adds one pass of the loop. Anything else before ] makes the
                    // declaration fail.
                    int dimension = 0; // В квадратных скобках внутри запятых
                    do
                    {
                        dimension++;
                        if (tokens != null)
                        {
                            tokens.Push(parser.CurrentToken);
                        }
                        parser.MoveNext();
                    } while (parser.MatchDelimiter(","));

                    if (!parser.MatchDelimiter("]")) // Закрывается ли квадратная скобка
                    {
                        return null;
                    }

                    if (tokens != null)
                    {
                        tokens.Push(parser.CurrentToken);
                    }

                    parser.MoveNext();

                    // MakeArrayType() yields the vector type T[], whereas MakeArrayType(1) would
                    // give a separate rank-1 multidimensional type, so rank 1 must take this
                    // branch.
                    if (dimension == 1)
                    {
                        type = type.MakeArrayType();
                    }
                    else
                    {
                        type = type.MakeArrayType(dimension);
                    }
                }

                if (parser.TokenType != TokenType.Ident)
                {
                    return null;
                }

                parameter = Expression.Parameter(type, parser.TokenText);
            }
            if (tokens != null)
            {
                tokens.Push(parser.CurrentToken);
            }
            parser.MoveNext();

            return parameter;
        }

        /// <summary>
        /// Reads comma-separated declarations up to ) and then consumes the ). The current token
        /// must be the one after the opening (, and () yields an empty list. A separator other than
        /// , or ) returns null, so that the caller can treat the text as something else.
        /// </summary>
        private List<ParameterExpression> TryParseParametersDeclaration(Stack<Token> tokens)
        {
            List<ParameterExpression> parameters = new List<ParameterExpression>();

            if (parser.TokenType == TokenType.Ident)
            {
                while (parser.TokenType == TokenType.Ident)
                {
                    ParameterExpression parameter = TryParseParameterDeclaration(tokens);
                    if (parameter == null)
                    {
                        break;
                    }
                    parameters.Add(parameter);
                    if (parser.TokenType == TokenType.Delimiter)
                    {
                        if (parser.TokenText == ")")
                        {
                            break;
                        }
                        if (parser.TokenText == ",")
                        {
                            if (tokens != null)
                            {
                                tokens.Push(parser.CurrentToken);
                            }
                            parser.MoveNext();
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
                if (!parser.MatchDelimiter(")"))
                {
                    return null;
                }
            if (tokens != null)
            {
                tokens.Push(parser.CurrentToken);
            }
            parser.MoveNext();

            return parameters;
        }

        /// <summary>
        /// Decides whether the tokens ahead start a lambda and, if they do, returns its parameters
        /// with =&gt; already consumed. Two forms are tried: a parenthesized list and a single
        /// declaration. When no =&gt; follows, the consumed tokens go back to the parser and null
        /// is returned, so ordinary parsing can start from that position.
        /// </summary>
        private List<ParameterExpression> TryParseLambdaExpressionArgs(Parser parser)
        {
            Stack<Token> tokens = new Stack<Token>(); // Стек токенов начинвется с пустой строки. Мы пытаемся записывать сюда параметры. любой код внутри скобок. Пока не дойдем до закрывающей скобки
            List<ParameterExpression> parameters = new List<ParameterExpression>();
            if (parser.MatchDelimiter("("))
            {
                tokens.Push(parser.CurrentToken);    // разбираем (, если встречается ( идет проверка на лямбду
                parser.MoveNext();
                parameters = TryParseParametersDeclaration(tokens);    // Проверяет, пытивается ли свойство быть парсимым. Если не пасрится - это не лямда
                if (parameters != null && parser.MatchOperator("=>"))  // Если параметры парсятся и если появляется стрелка
                {
                    parser.MoveNext();
                    return parameters;
                }

                // Popping the stack hands the tokens back in the reverse of the order they were
                // read.
                while (tokens.Count > 0) // пытаемся вернуть токен обратно - это не лямбда
                {
                    parser.PutBack(tokens.Pop());
                }

                return null;


            }
            else
                if (parser.TokenType == TokenType.Ident)
                {
                    ParameterExpression parameter = TryParseParameterDeclaration(tokens); // Пытаемся парсить тип и поставить его
                    if (parameter != null)
                    {
                        parameters.Add(parameter);
                        if (parser.TokenType == TokenType.Operator && parser.TokenText == "=>")
                        {
                            parser.MoveNext();
                            return parameters;
                        }
                    }
                    parser.PutBack(tokens.Pop());
                    return null;

                }
            return null;
        }

        /// <summary>
        /// Reads items up to closing, starting with the current token on the opening bracket; the
        /// first MoveNext skips that bracket and the last one consumes closing. f() gives an empty
        /// list and f(1, 2) gives two items, while an item followed by anything other than a comma
        /// or closing is a syntax error. Items are parsed at the + and - level, so a comparison
        /// needs parentheses.
        /// </summary>
        private List<Expression> ParseSequence(String closing)
        {
            List<Expression> exprs = new List<Expression>();
            parser.MoveNext();

            while (!parser.MatchDelimiter(closing))
            {
                exprs.Add(ParsePlusMinus(parser));

                if (parser.MatchDelimiter(closing))
                    break;

                if (!parser.MatchDelimiter(","))
                    throw SyntaxErrorException.Create(parser, "sequence has mistakes");

                parser.MoveNext();
            }
            parser.MoveNext();
            return exprs;
        }

        private List<Expression> ParseArgs(Parser parser)
        {
            return ParseSequence(")");
        }
        

        /// <summary>
        /// Resolves only names that are parameters currently in the context; any other name is
        /// reported as unknown.
        /// </summary>
        private Expression ParseVariable(string ident)
        {
            ParameterExpression variable = context.LookupParameter(ident);
            if (variable != null)
            {
                return variable;
            }
            throw SyntaxErrorException.Create(parser, string.Format("Unknown identifier {0}", ident));
        }

    }
}
