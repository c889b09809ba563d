namespace Dart.Parsing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.IO;

    public class MacroParser
    {
        protected ParserInput reader = null;
        protected ParserMode mode = ParserMode.SingleLineComments | ParserMode.MultiLineComments;
        protected Stack<Token> tokens = new Stack<Token>();

        public MacroParser(ParserInput r)
        {
            reader = r;
        }

        public MacroParser(TextReader r) :
            this(new ParserTextInput(r)) { }

        public MacroParser(Stream s) :
            this(new ParserTextInput(s)) { }

        public MacroParser(string s) :
            this(new ParserTextInput(s)) { }

        public bool PositionKnown
        {
            get
            {
                return reader is IPositionKnown;
            }
        }

        public int Position
        {
            get
            {
                return ((IPositionKnown)reader).Position;
            }
        }

        public Token CurrentToken
        {
            get
            {
                return tokens.Peek();
            }
        }

        public string TokenText
        {
            get
            {
                return CurrentToken.Text;
            }
        }

        public TokenType TokenType
        {
            get
            {
                return CurrentToken.Type;
            }
        }

        public int IntegerValue
        {
            get
            {
                return CurrentToken.IntegerValue;
            }
        }

        public double DoubleValue
        {
            get
            {
                return CurrentToken.DoubleValue;
            }
        }

        public int GetPositiveInteger()
        {
            if (MoveNext() != TokenType.Integer || CurrentToken.IntegerValue <= 0)
                throw SyntaxErrorException.Create(this, "Expecting positive int");

            return CurrentToken.IntegerValue;
        }

        public double GetDouble()
        {
            if (MoveNext() == TokenType.Double) return DoubleValue;
            else if (TokenType == TokenType.Integer) return IntegerValue;
            else throw SyntaxErrorException.Create(this, "Expecting floating-point number");
        }

        #region Reading/Putting entities
        public TokenType MoveNext()
        {
            if (tokens.Count == 0) tokens.Push(GetNextToken());
            else if (tokens.Count > 0 && CurrentToken.Type == TokenType.Eof) return TokenType.Eof;
            else
            {
                tokens.Pop();
                if (tokens.Count == 0) tokens.Push(GetNextToken());
            }

            return CurrentToken.Type;
        }

        public void PutBack(Token token)
        {
            tokens.Push(token);
        }

        protected Token GetNextToken()
        {
            try
            {
                int ch = GetChar();
                while (ch != -1 && Char.IsWhiteSpace((char)ch)) ch = GetChar();

                if (ch == '+' || ch == '-')
                {
                    // operator or number sign
                    if ((mode & ParserMode.SignedNumbers) != 0)
                    {
                        reader.PutBack((char)ch);
                        return GetNumber();
                    }
                    else return new Token(TokenType.Operator, (char)ch);
                }

                if (Char.IsDigit((char)ch))
                {
                    reader.PutBack((char)ch);
                    return GetNumber();
                }

                if (ch == '.')
                {
                    int nextCh = reader.GetChar();
                    reader.PutBack((char)nextCh);
                    if (Char.IsDigit((char)nextCh))
                    {
                        // number
                        reader.PutBack((char)ch);
                        return GetNumber();
                    }

                    return new Token(TokenType.Delimiter, (char)ch);
                }

                if (Char.IsLetter((char)ch) || ch == '_')
                {
                    reader.PutBack((char)ch);
                    return GetIdent();
                }

                if (ch == '@')
                {
                    return GetDateTime();
                }

                if (ch == '=')
                {
                    int nextCh = reader.GetChar();
                    if (nextCh == '>') return new Token(TokenType.Operator, "=>");
                    if (nextCh == '=') return new Token(TokenType.Operator, "==");
                    reader.PutBack((char)nextCh);
                    return new Token(TokenType.Delimiter, (char)ch);
                }

                if (ch == '>')
                {
                    int nextCh = reader.GetChar();
                    if (nextCh == '=') return new Token(TokenType.Operator, ">=");
                    reader.PutBack((char)nextCh);
                    return new Token(TokenType.Operator, (char)ch);
                }

                if (ch == '<')
                {
                    int nextCh = reader.GetChar();
                    if (nextCh == '=') return new Token(TokenType.Operator, "<=");
                    reader.PutBack((char)nextCh);
                    return new Token(TokenType.Operator, (char)ch);
                }

                if (ch == '&')
                {
                    int nextCh = reader.GetChar();
                    if (nextCh == '&') return new Token(TokenType.Operator, "&&");
                    reader.PutBack((char)nextCh);
                    throw SyntaxErrorException.Create(this, "unknown token '&'");
                }

                if (ch == '|')
                {
                    int nextCh = reader.GetChar();
                    if (nextCh == '|') return new Token(TokenType.Operator, "||");
                    reader.PutBack((char)nextCh);
                    throw SyntaxErrorException.Create(this, "unknown token '|'");
                }


                if (ch == '\"')
                {
                    return GetString((char)ch);
                }

                return new Token(TokenType.Delimiter, (char)ch);
            }
            catch (Exception e)
            {
                throw SyntaxErrorException.Create(this, "cannot parse the token", e);
            }
        }

        private Token GetDateTime()
        {
            StringBuilder sb = new StringBuilder();
            int ch = GetChar();
            if (ch != '\"') throw SyntaxErrorException.Create(this, "expect for '\"' after '@' (a date string)");

            ch = GetChar();
            while (ch != '\"')
            {
                if (ch == -1) throw SyntaxErrorException.Create(this, "EOF in date string");
                sb.Append((char)ch); ch = GetChar();
            }
            string dts = sb.ToString();

            DateTime date;
            if (!DateTime.TryParse(dts, out date)) // timespan
            {
                // FORMAT: [Nd] [Nh] [Nm] [Ns] [Nw]
                string[] entries = dts.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (entries.Length == 0) throw SyntaxErrorException.Create(this, "time interval is empty");

                int days = -1;
                int hours = -1;
                int minutes = -1;
                int seconds = -1;
                int weeks = -1;

                foreach (string entry in entries)
                {
                    var unit = entry[entry.Length - 1];
                    switch (char.ToLower(unit))
                    {
                        case 'd':
                            if (days != -1) throw SyntaxErrorException.Create(this, "time interval has duplicate entries");
                            days = int.Parse(entry.Substring(0, entry.Length - 1));
                            break;
                        case 'h':
                            if (hours != -1) throw SyntaxErrorException.Create(this, "time interval has duplicate entries");
                            hours = int.Parse(entry.Substring(0, entry.Length - 1));
                            break;
                        case 'm':
                            if (minutes != -1) throw SyntaxErrorException.Create(this, "time interval has duplicate entries");
                            minutes = int.Parse(entry.Substring(0, entry.Length - 1));
                            break;
                        case 's':
                            if (seconds != -1) throw SyntaxErrorException.Create(this, "time interval has duplicate entries");
                            seconds = int.Parse(entry.Substring(0, entry.Length - 1));
                            break;
                        case 'w':
                            if (weeks != -1) throw SyntaxErrorException.Create(this, "time interval has duplicate entries");
                            weeks = int.Parse(entry.Substring(0, entry.Length - 1));
                            break;
                        default:
                            throw SyntaxErrorException.Create(this, "time interval has unknown entry");
                    }
                }

                return new Token(new TimeSpan((days > 0 ? days : 0) + (weeks > 0 ? weeks * 7 : 0), hours > 0 ? hours : 0, 
                    minutes > 0 ? minutes : 0, seconds > 0 ? seconds : 0));
            }

            return new Token(date);
        }

        protected Token GetIdent()
        {
            StringBuilder sb = new StringBuilder();
            int ch = GetChar();
            while (ch != -1 &&
                (Char.IsLetter((char)ch) || Char.IsDigit((char)ch) || ch == '_'))
            {
                sb.Append((char)ch);
                ch = GetChar();
            }

            if (ch != -1) reader.PutBack((char)ch);
            return new Token(TokenType.Ident, sb.ToString());
        }

        protected Token GetString(int quote) 
        {
            StringBuilder sb = new StringBuilder();
            int ch = GetChar();
            while (ch != quote)
            {
                if (ch == -1) throw SyntaxErrorException.Create(this, "EOF in string");
                sb.Append((char)ch); ch = GetChar();
            }
            string str = sb.ToString();
            if (quote == '\"') 
                return new Token(TokenType.String2, str);
            return new Token(TokenType.String1, str);
        }

        protected Token GetNumber()
        {
            StringBuilder sb = new StringBuilder();
            bool isDouble = false; // определим тип токена после окончания чтения

            int ch = GetChar();
            // Получим знаки
            if (ch == '+' || ch == '-') { sb.Append((char)ch); ch = GetChar(); }

            // Получим целую часть
            while (Char.IsDigit((char)ch))
            {
                sb.Append((char)ch);
                ch = GetChar();
            }

            if (ch == '.')
            {
                // это вещественное
                isDouble = true;
                sb.Append((char)ch);
                ch = GetChar();

                // Получим дробную часть
                while (Char.IsDigit((char)ch))
                {
                    sb.Append((char)ch);
                    ch = GetChar();
                }
            }

            if (ch == 'e' || ch == 'E')
            {
                // это вещественное
                isDouble = true;
                sb.Append((char)ch); // e, E
                ch = GetChar();
                if (ch == '+' || ch == '-') { sb.Append((char)ch); ch = GetChar(); }
                if (!Char.IsDigit((char)ch)) throw SyntaxErrorException.Create(this, "the number has an incorrect syntax");
                while (Char.IsDigit((char)ch))
                {
                    sb.Append((char)ch);
                    ch = GetChar();
                }
            }

            // Последний символ к числу не относится - вернем его назад
            reader.PutBack((char)ch);
            string s = sb.ToString(); // преобразуем

            // определим тип и вернем токен
            var nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            try
            {
                if (isDouble)
                    return new Token(double.Parse(s, nfi));
                else return new Token(int.Parse(s, nfi));
            }
            catch (Exception)
            {
                throw SyntaxErrorException.Create(this, "the number has an incorrect syntax");
            }
        }
        #endregion

        public bool MatchDelimiter(string ch)
        {
            return CurrentToken.Type == TokenType.Delimiter && CurrentToken.Text == ch;
        }

        public bool MatchOperator(string op)
        {
            return CurrentToken.Type == TokenType.Operator && CurrentToken.Text == op;
        }

        protected int GetChar()
        {
            // Read char and handle EOF error
            int ch = reader.GetChar();
            if (ch == -1)
                return -1;

            // Skip comments
            if (ch == '/')
            {
                int nextCh = reader.GetChar();
                if (nextCh == '/' && (mode & ParserMode.SingleLineComments) != 0)
                {
                    // SL comments
                    do
                    {
                        ch = reader.GetChar();
                    } while (ch != '\n' && ch != -1);
                }
                else if (nextCh == '*' && (mode & ParserMode.MultiLineComments) != 0)
                {
                    // ML comments
                    int nestingLvl = 1;

                    while (true)
                    {
                        ch = reader.GetChar();
                        if (ch == -1) throw SyntaxErrorException.Create(this, "EOF in comment");

                        if (ch == '*')
                        {
                            nextCh = reader.GetChar();
                            if (nextCh == -1) throw SyntaxErrorException.Create(this, "EOF in comment");
                            if (nextCh == '/' && --nestingLvl <= 0)
                            {
                                ch = ' ';
                                break;
                            }
                        }
                        else if (ch == '/')
                        {
                            nextCh = reader.GetChar();
                            if (nextCh == -1) throw SyntaxErrorException.Create(this, "EOF in comment");
                            if (nextCh == '*') ++nestingLvl;
                        }
                    } // while ( true ) 
                }
                else reader.PutBack((char)nextCh);
            }

            return ch;
        }
        #region Extended methods for Macro parser

        public bool MatchKeyword(string text)
        {
            return TokenType == TokenType.Ident && TokenText == text;
        }

        #endregion
    }
}
