using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

namespace Dart.Parsing
{
	/// <summary>
	/// The Parser base class is an abstract parser that parses formal languages using an ASCII
	/// character based front end and a token front end. The former handles character reading, while
	/// the latter is a lookahead system that can tokenize the input, returning a token at as time.
	/// These two layers can be used in combination, or independently.
	/// </summary>
	public class Parser
	{
		protected ParserInput reader;
		protected ParserMode mode = ParserMode.SingleLineComments | ParserMode.MultiLineComments;
		protected Stack<Token> tokens = new Stack<Token>();

		/// <summary>
		/// Construct parser given a reader
		/// </summary>
		/// <param name="r">an instance of parser reader</param>
		public Parser(ParserInput r)
		{
			reader = r;
		}

		/// <summary>
		/// Construct parser given an input stream reader
		/// </summary>
		/// <param name="r">text input stream reader</param>
		public Parser(TextReader r)
		{
			reader = new ParserTextInput(r);
		}

		/// <summary>
		/// Construct parser given a reader
		/// </summary>
		/// <param name="s">stream reader</param>
		public Parser(Stream s)
		{
			reader = new ParserTextInput(s);
		}

		/// <summary>
		/// Construct parser given an input string
		/// </summary>
		/// <param name="s">input string</param>
		public Parser(string s)
		{
			reader = new ParserTextInput(s);
		}

		/// <summary>
		/// Is reader text position information available?
		/// </summary>
		public bool PositionKnown
		{
			get { return reader is IPositionKnown; }
		}

		/// <summary>
		/// Returns current reader's text position
		/// </summary>
		public int Position
		{
			get { return ((IPositionKnown)reader).Position; }
		}

		/// <summary>
		/// Returns current token
		/// </summary>
		public Token CurrentToken
		{
			get { return tokens.Peek(); }
		}

		/// <summary>
		/// Return current token's text, such as delimiter, operator or identifier name
		/// </summary>
		public string TokenText
		{
			get { return CurrentToken.Text; }
		}

		/// <summary>
		/// Return current token type, which can be one of end-of-file, nil, ident, operator, delimeter,
		/// integer, double or string.
		/// </summary>
		public TokenType TokenType
		{
			get { return CurrentToken.Type; }
		}

		/// <summary>
		/// Return current token integer value. The result is valid only when
		/// TokenType is TokenType.Integer. Otherwise an exception is raised.
		/// </summary>
		public int IntegerValue
		{
			get { return CurrentToken.IntegerValue; }
		}

		/// <summary>
		/// Return current token floating-point value. The result is valid only when
		/// TokenType is TokenType.Integer or TokenType.Double. Otherwise an exception
		/// is raised.
		/// </summary>
		public double DoubleValue
		{
			get { return CurrentToken.DoubleValue; }
		}

		/// <summary>
		/// Get positive integer literal
		/// </summary>
		/// <returns>The result of parsing</returns>
		public int GetPositiveInteger()
		{
			if( MoveNext() != TokenType.Integer || CurrentToken.IntegerValue <= 0 )
				throw SyntaxErrorException.Create(this, "Expecting positive int");

			return CurrentToken.IntegerValue;
		}

		/// <summary>
		/// Get floating point number, integers are converted to floating-point numbers
		/// </summary>
		/// <returns>The result of parsing</returns>
		public double GetDouble()
		{
			if( MoveNext() == TokenType.Double )
				return DoubleValue;
			else if( TokenType == TokenType.Integer )
				return IntegerValue;

			throw SyntaxErrorException.Create(this, "Expecting floating-point number");
		}

		/// <summary>
		/// Get the next token.
		/// Always returns a valid token, so you may check against EofType.
		/// </summary>
		/// <returns>Parsed token</returns>
		public TokenType MoveNext()
		{
			if( tokens.Count == 0 )
				tokens.Push(GetNextToken());
			else
			{
				if( tokens.Count > 0 && CurrentToken.Type == TokenType.Eof )
					return TokenType.Eof;

				tokens.Pop();
				if( tokens.Count == 0 )
					tokens.Push(GetNextToken());
			}

			return CurrentToken.Type;
		}

		/// <summary>
		/// Push a token to the stream
		/// </summary>
		/// <param name="token">New token</param>
		public void PutBack(Token token)
		{
			tokens.Push(token);
		}

		/// <summary>
		/// Returns next token without "cache"
		/// </summary>
		/// <returns>Next token</returns>
		protected Token GetNextToken()
		{
			try
			{
				// Skip whitespace
				int ch = GetChar();

				while( ch != -1 && char.IsWhiteSpace((char)ch) )
					ch = GetChar();

				if( ch == -1 )
					return new Token(TokenType.Eof, "");

				if( (ch == '+' || ch == '-') &&
					(mode & ParserMode.SignedNumbers) != 0 )
				{
					reader.PutBack((char)ch);
					return GetNumber();
				}
				else if( ch == '+' || ch == '-' )
				{
					return new Token(TokenType.Operator, (char)ch);
				}
				else if( char.IsDigit((char)ch) )
				{
					reader.PutBack((char)ch);
					return GetNumber();
				}
				else if( ch == '.' )
				{
					int ch2 = reader.GetChar();
					if( ch2 != -1 )
						reader.PutBack((char)ch2);
					if( char.IsDigit((char)ch2) )
					{
						reader.PutBack((char)ch);
						return GetNumber();
					}
					else
						return new Token(TokenType.Delimiter, (char)ch);
				}
				else if( char.IsLetter((char)ch) || ch == '_' )
				{
					reader.PutBack((char)ch);
					return GetIdent();
				}
				else if( ch == '@' )
				{
					return GetDateTime();
				}
				else if( ch == '=' )
				{
					int ch2 = reader.GetChar();
					if( ch2 == '>' )
						return new Token(TokenType.Operator, "=>");
					else if( ch2 == '=' )
						return new Token(TokenType.Operator, "==");
					if( ch2 != -1 )
						reader.PutBack((char)ch2);
					return new Token(TokenType.Delimiter, (char)ch);
				}
				else if( ch == '>' )
				{
					int ch2 = reader.GetChar();
					if( ch2 == '=' )
						return new Token(TokenType.Operator, ">=");
					if( ch2 != -1 )
						reader.PutBack((char)ch2);
					return new Token(TokenType.Operator, (char)ch);
				}
				else if( ch == '<' )
				{
					int ch2 = reader.GetChar();
					if( ch2 == '=' )
						return new Token(TokenType.Operator, "<=");
					if( ch2 != -1 )
						reader.PutBack((char)ch2);
					return new Token(TokenType.Operator, (char)ch);
				}
				else if( ch == '!' )
				{
					int ch2 = reader.GetChar();
					if( ch2 == '=' )
						return new Token(TokenType.Operator, "!=");
					if( ch2 != -1 )
						reader.PutBack((char)ch2);
					return new Token(TokenType.Delimiter, (char)ch);
				}
				else if( ch == '&' )
				{
					int ch2 = reader.GetChar();
					if( ch2 == '&' )
						return new Token(TokenType.Operator, "&&");
					reader.PutBack((char)ch2);
					throw SyntaxErrorException.Create(this, "unknown token '&'");
				}
				else if( ch == '|' )
				{
					int ch2 = reader.GetChar();
					if (ch2 == '|')
						return new Token(TokenType.Operator, "||");
					reader.PutBack((char)ch2);
					throw SyntaxErrorException.Create(this, "unknown token '|'");
				}
				else if( ch == '\"' )
				{
					return GetString(ch);
				}
				return new Token(TokenType.Delimiter, (char)ch);
			}
			catch( Exception ex )
			{
				throw SyntaxErrorException.Create(this, "cannot parse the token", ex);
			}
		}

		private Token GetDateTime()
		{
			StringBuilder buffer = new StringBuilder();
			// @"yyyy-MM-dd HH:mm:ss"
			int ch = GetChar();
			if( ch != '\"' )
				throw SyntaxErrorException.Create(this, "expect for '\"' after '@' (a date string)");

			ch = GetChar();

			while( ch != '\"' )
			{
				if( ch == -1 )
					throw SyntaxErrorException.Create(this, "EOF in date string");

				buffer.Append((char)ch);
				ch = GetChar();
			}

			string s = buffer.ToString();
			DateTime dt;

			if( !DateTime.TryParse(s, out dt) )
			{
				string[] parts = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

				if( parts.Length == 0 )
					throw SyntaxErrorException.Create(this, "time interval is empty");

				int d = -1;
				int h = -1;
				int m = -1;
				int sc = -1;
				int w = -1;

				foreach( string part in parts )
				{
					char t = part[part.Length - 1];
					switch( char.ToLower(t) )
					{
						case 'd':
							if( d != -1 )
								throw SyntaxErrorException.Create(this, "time interval has duplicate entries");

							d = int.Parse(part.Substring(0, part.Length - 1));
							break;

						case 'h':
							if( h != -1 )
								throw SyntaxErrorException.Create(this, "time interval has duplicate entries");

							h = int.Parse(part.Substring(0, part.Length - 1));
							break;

						case 'm':
							if( m != -1 )
								throw SyntaxErrorException.Create(this, "time interval has duplicate entries");

							m = int.Parse(part.Substring(0, part.Length - 1));
							break;

						case 's':
							if( sc != -1 )
								throw SyntaxErrorException.Create(this, "time interval has duplicate entries");

							sc = int.Parse(part.Substring(0, part.Length - 1));
							break;

						case 'w':
							if( w != -1 )
								throw SyntaxErrorException.Create(this, "time interval has duplicate entries");

							w = int.Parse(part.Substring(0, part.Length - 1));
							break;

						default:
							throw SyntaxErrorException.Create(this, "time interval has unknown entry");
					}
				}

				return new Token(new TimeSpan((d > 0 ? d : 0) + (w > 0 ? w * 7 : 0), h  > 0? h : 0, m > 0 ? m : 0, sc > 0 ? sc : 0));
			}
			return new Token(dt); 
		}

		/// <summary>
		/// Return next token as an identifier
		/// </summary>
		protected Token GetIdent()
		{
			StringBuilder buffer = new StringBuilder();
			int ch = GetChar();

			while( char.IsLetter((char)ch) ||
				char.IsDigit((char)ch) || ch == '_' && ch != -1 )
			{
				buffer.Append((char)ch);
				ch = GetChar();
			}
			if( ch != -1 )
				reader.PutBack((char)ch);

			return new Token(TokenType.Ident, buffer.ToString());
		}

		/// <summary>
		/// Get string literal that starts with a quote
		/// </summary>
		/// <param name="quote">quote mark (' or ")</param>
		/// <returns></returns>
		protected Token GetString(int quote)
		{
			StringBuilder buffer = new StringBuilder();
			int ch;
			for( ch = reader.GetChar(); ch != quote; ch = reader.GetChar() )
			{
				if( ch == -1 )
					throw SyntaxErrorException.Create(this, "EOF in string");

				buffer.Append((char)ch);
			}

			string s = buffer.ToString();

			if( quote == '\"' )
				return new Token(TokenType.String2, s);

			return new Token(TokenType.String1, s);
		}

		/// <summary>
		/// Get number literals ( [+/-]\d+[.\d+[E|e[+/-]\d+]] )
		/// </summary>
		/// <returns></returns>
		protected Token GetNumber()
		{
			StringBuilder buffer = new StringBuilder();
			bool floatingPoint = false;
			int ch = GetChar();

			if( ch == '+' || ch == '-' )
			{
				buffer.Append((char)ch);
				ch = GetChar();
			}

			while( char.IsDigit((char)ch) )
			{
				buffer.Append((char)ch);
				ch = GetChar();
			}

			if( ch == '.' )
			{
				floatingPoint = true;
				buffer.Append((char)ch);
				ch = GetChar();
				while( char.IsDigit((char)ch) )
				{
					buffer.Append((char)ch);
					ch = GetChar();
				}
			}

			if( ch == 'e' || ch == 'E' )
			{
				floatingPoint = true;
				buffer.Append((char)ch);
				ch = GetChar();
				if( ch == '+' || ch == '-' )
				{
					buffer.Append((char)ch);
					ch = GetChar();
				}

				if( !char.IsDigit((char)ch) )
					throw SyntaxErrorException.Create(this, "the number has an incorrect syntax");

				while( char.IsDigit((char)ch) )
				{
					buffer.Append((char)ch);
					ch = GetChar();
				}
			}

			if( ch != -1 )
				reader.PutBack((char)ch);

			string s = buffer.ToString();
			NumberFormatInfo formatInfo = new NumberFormatInfo();
			formatInfo.NumberDecimalSeparator = ".";
			try
			{
				if( floatingPoint )
					return new Token(double.Parse(s, formatInfo));
				return new Token(int.Parse(s, formatInfo));
			}
			catch( Exception )
			{
				throw SyntaxErrorException.Create(this, "the number has an incorrect syntax");
			}
		}

		/// <summary>
		/// Returns true if the current token is a delimiter and its text matches the string given.
		/// </summary>
		/// <param name="ch">The operator or delimiter string</param>
		/// <returns>true if the current token is a delimiter and its text matches the string given</returns>
		public bool MatchDelimiter(string ch)
		{
			return CurrentToken.Type == TokenType.Delimiter && CurrentToken.Text == ch;
		}

		/// <summary>
		/// Returns true if the current token is an operator and its text matches the string given.
		/// </summary>
		/// <param name="op">The operator or delimiter string</param>
		/// <returns>true if the current token is an operator and its text matches the string given</returns>
		public bool MatchOperator(string op)
		{
			return CurrentToken.Type == TokenType.Operator && CurrentToken.Text == op;
		}

		/// <summary>
		/// Returns next character. Note that this function returns -1 on EOF.
		/// The EOF constant is not used because EOF has other semantics in
		/// .NET.
		/// </summary>
		/// <returns>Next character on the input stream</returns>
		protected int GetChar()
		{
			int ch = reader.GetChar();

			if( ch == -1 )
				return -1;

			if( ch == '/' )
			{
				int ch2 = reader.GetChar();
				if( ch2 == '/' && (mode & ParserMode.SingleLineComments) != 0 )
				{
					do
					{
						ch = reader.GetChar();
						if( ch == '\n' )
							break;
					} while( ch != -1 );
				}
				else if( ch2 == '*' && (mode & ParserMode.MultiLineComments) != 0 )
				{
					int nest = 1;
					do
					{
						ch = reader.GetChar();
						if( ch == -1 )
							throw SyntaxErrorException.Create(this, "EOF in comment");
						else if( ch == '*' )
						{
							ch2 = reader.GetChar();
							if( ch2 == -1 )
								throw SyntaxErrorException.Create(this, "EOF in comment");
							else if( ch2 == '/' )
							{
								if( --nest <= 0 )
								{
									ch = ' ';
									break;
								}
							}
							else
								reader.PutBack((char)ch2);
						}
						else if( ch == '/' )
						{
							ch2 = reader.GetChar();
							if( ch2 == -1 )
								throw SyntaxErrorException.Create(this, "EOF in comment");
							else if( ch2 == '*' )
								nest++;
						}
					} while( true );
				}
				else if( ch2 != -1 )
				{
					reader.PutBack((char)ch2);
				}
			}
			return ch;
		}

		/// <summary>
		/// Check if next Ident token matches argument
		/// </summary>
		/// <param name="text">An identifier to match</param>
		/// <returns>true if the current token is an identifier and its text matches the string given</returns>
		public bool MatchKeyword(string text)
		{
			return TokenType == TokenType.Ident && TokenText == text;
		}
	}
}
