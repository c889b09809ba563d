using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Globalization;

namespace VisualEsse.DataEngine
{
public class Parser
{
    protected double tokenDouble;
    protected int tokenInteger;
    protected IParserReader reader = null;
    protected ParserMode mode = 
        ParserMode.SignedNumbers |
        ParserMode.SingleLineComments |
        ParserMode.MultiLineComments;
    /// <summary>
    /// Once this is Eof it stays Eof, and GetToken returns at once without reading.
    /// </summary>
    protected TokenType tokenType = TokenType.Nothing;
    protected string tokenText = "";
    /// <summary>
    /// A two-deep pushback stack, where -1 means empty; putback1 is the top and is read first.
    /// </summary>
    protected int putback1 = -1;
    protected int putback2 = -1;

    public Parser(TextReader r)
    {
        reader = new TextReaderWrapper(r);
    }

    public Parser(Stream s)
    {
        reader = new AsciiStreamWrapper(s);
    }

    public string TokenText
    {
        get
        {
            return tokenText;
        }
    }

    public TokenType TokenType
    {
        get
        {
            return tokenType;
        }
    }

    public int IntegerValue
    {
        get
        {
            return tokenInteger;
        }
    }

    public double DoubleValue
    {
        get
        {
            return tokenDouble;
        }
    }

    /// <summary>
    /// Reads one token and requires an Integer above zero: 0, -3 and 3.0 all throw ParserException.
    /// </summary>
    public int GetPositiveInteger()
    {
        if (GetToken() != TokenType.Integer || tokenInteger <= 0)
            throw new ParserException("Expecting positive int");
        return tokenInteger;
    }

    /// <summary>
    /// Reads one token; an Integer is widened, so "7" returns 7.0.
    /// </summary>
    public double GetDouble()
    {
        if (GetToken() == TokenType.Double)
            return tokenDouble;
        else if (tokenType == TokenType.Integer)
            return tokenInteger;
        else
            throw new ParserException("Expecting floating-point number");
    }

    public TokenType GetToken()
    {
        if (tokenType == TokenType.Eof)
            return TokenType.Eof;

        int ch = GetChar();
        while (ch != -1 && Char.IsWhiteSpace((char)ch))
            ch = GetChar();

        if (ch == -1)
        {
            tokenText = "";
            tokenType = TokenType.Eof;
            return tokenType;
        }

        if (ch == '+' || ch == '-')
        {
            // With SignedNumbers off, a sign falls through and comes back as a one-character Char
            // token.
            if ((mode & ParserMode.SignedNumbers) != 0)
            {
                PutBack((char)ch);
                return GetNumber();
            }
        }
        else if (Char.IsDigit((char)ch))
        {
            PutBack((char)ch);
            return GetNumber();
        }
        else if (ch == '.')
        {
            // A dot starts a number only when a digit follows it. Both are then pushed back, dot
            // last so it is read first, which fills both pushback slots. So ".5" becomes Double
            // 0.5 and a lone "." becomes a Char.
            int ch2 = GetChar();
            if (ch2 != -1)
                PutBack((char)ch2);
            if (Char.IsDigit((char)ch2))
            {
                PutBack((char)ch);
                return GetNumber();
            }
        }
        else if (Char.IsLetter((char)ch) || ch == '_')
        {
            PutBack((char)ch);
            return GetIdent();
        }

        tokenText = ((char)ch).ToString();
        tokenType = TokenType.Char;

        return tokenType;
   }

    /// <summary>
    /// Collects letters, digits and underscores; the first other character is pushed back for the
    /// next token.
    /// </summary>
    protected TokenType GetIdent()
    {
        StringBuilder sb = new StringBuilder();

        int ch = GetChar();
        while (ch != -1 && (Char.IsLetter((char)ch) || Char.IsDigit((char)ch) || (char)ch == '_'))
        {
            sb.Append((char)ch);
            ch = GetChar();
        }

        if (ch != -1)
            PutBack((char)ch);

        tokenText = sb.ToString();
        tokenType = TokenType.Ident;

        return tokenType;
    }

    /// <summary>
    /// Scans an optional sign, digits, an optional fraction and an optional exponent. Either of the
    /// last two makes a Double: "-12" gives Integer -12 and "1.5e3" gives Double 1500.
    /// </summary>
    protected TokenType GetNumber()
    {
        StringBuilder sb = new StringBuilder();
        bool bAmDouble = false;

        int ch = GetChar();

        if (ch == '+' || ch == '-')
        {
            sb.Append((char)ch);
            ch = GetChar();
        }

        while (Char.IsDigit((char)ch))
        {
            sb.Append((char)ch);
            ch = GetChar();
        }

        if (ch == '.')
        {
            bAmDouble = true;

            sb.Append((char)ch);
            ch = GetChar();

            while (Char.IsDigit((char)ch))
            {
                sb.Append((char)ch);
                ch = GetChar();
            }
        }

        if (ch == 'e' || ch == 'E')
        {
            bAmDouble = true;

            sb.Append((char)ch);
            ch = GetChar();

            if (ch == '+' || ch == '-')
            {
                sb.Append((char)ch);
                ch = GetChar();
            }

            // An exponent needs at least one digit, so "2e" or "2e+" throws.
            if (!Char.IsDigit((char)ch))
                throw new ParserException("Syntax error parsing number");

            while (Char.IsDigit((char)ch))
            {
                sb.Append((char)ch);
                ch = GetChar();
            }
        }

        if (ch != -1)
            PutBack((char)ch);

        tokenText = sb.ToString();

        // A fixed "." separator keeps parsing the same whatever the current culture.
        NumberFormatInfo nfi = new NumberFormatInfo();
        nfi.NumberDecimalSeparator = ".";

        // Parse failures, including an integer beyond Int32 range, are rethrown as
        // ParserException.
        try
        {
            if (bAmDouble)
            {
                tokenType = TokenType.Double;
                tokenDouble = Double.Parse(tokenText, nfi);
            }
            else
            {
                tokenType = TokenType.Integer;
                tokenInteger = Int32.Parse(tokenText, nfi);
            }
        }
        catch (Exception)
        {
            throw new ParserException("Syntax error parsing number");
        }

        return tokenType;
    }

    /// <summary>
    /// Returns the next character or -1, taking pushed-back characters first. Those come back as
    /// they are and are not checked for comments again.
    /// </summary>
    protected int GetChar()
    {
        // check if we have a putback char
        if (putback1 != -1)
        {
            if (putback2 != -1)
            {
                char ch = (char)putback1;
                putback1 = putback2;
                putback2 = -1;
                return ch;
            }
            else
            {
                char ch = (char)putback1;
                putback1 = -1;
                return ch;
            }
        }

        // read a char from the stream
        int c = reader.Read();

        // eof
        if (c == -1)
            return -1;

        // check for comment
        if (c == '/')
        {
            int c2 = reader.Read();
			// A // comment is read up to its newline, and that "\n" (or -1 at end of input) is
			// returned in the comment's place.
			if (c2 == '/' && (mode & ParserMode.SingleLineComments) != 0)
			{
				// eat single-line comment
				do
				{
					c = reader.Read();
				} 
				while (c != '\n' && c != -1);
			}
			else if (c2 == '*' && (mode & ParserMode.MultiLineComments) != 0)
			{
				// eat multi-line comment
				int nested = 1;
				while (true)
				{
					// read a char
					c = reader.Read();

					// error?
					if (c == -1)
						throw new ParserException("EOF in comment");

					// check for */ and /*
					if (c == '*')
					{
						// yes, so read next char, past any further stars
						do
						{
							c2 = reader.Read();
						}
						while (c2 == '*');
						if (c2 == -1)
							throw new ParserException("EOF in comment");

						// done?
						if (c2 == '/' && --nested == 0)
						{
							// yes, so fix c since we're using it afterwards
							c = ' ';
							break;
						}
					}
					else if (c == '/')
					{
						// no, so read next char
						c2 = reader.Read();
						if (c2 == -1)
							throw new ParserException("EOF in comment");

						// start of a nested comment?
						if (c2 == '*')
							++nested;
					}
				}
			}
			else
			{
				// put the back char
				putback1 = c2;
			}
        }

        // A closed block comment comes back as " ", so it separates tokens like whitespace. A "/"
        // that starts no comment is returned with the next character kept in putback1, which is
        // free here because the pushback branch above returns first.
        return c;
    }

    /// <summary>
    /// The newest character is read first; a third push only trips the debug assert.
    /// </summary>
    protected void PutBack(char ch)
    {
        if (putback1 == -1)
            putback1 = ch;
        else if (putback2 == -1)
        {
            putback2 = putback1;
            putback1 = ch;
        }
        else
            Debug.Assert(false);
    }
}
}
