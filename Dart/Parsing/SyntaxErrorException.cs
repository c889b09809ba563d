/*
 * Builds syntax-error exceptions whose message includes the parser position when the parser
 * reports one; the constructors are private, so instances come only from the Create factories, one
 * of which also carries an inner exception.
 */
namespace Dart.Parsing
{
    using System;

    public class SyntaxErrorException : ApplicationException
    {
        private SyntaxErrorException(string description)
            : base(description)
        {
        }

        private SyntaxErrorException(string description, Exception innerExc)
            : base(description, innerExc)
        {
        }

        private SyntaxErrorException()
        {
        }

        public static SyntaxErrorException Create(Parser p, string description)
        {
            // Description is argument 0 and position argument 1, so the message reads Syntax error
            // at, then the position, a colon and the description.
            if (p.PositionKnown)
                return new SyntaxErrorException(string.Format("Syntax error at {1}: {0}",
                            description, p.Position));
            else
                return new SyntaxErrorException(string.Format("Syntax error: {0}", description));
        }

        public static SyntaxErrorException Create(Parser p, string description, Exception ex)
        {
            if (p.PositionKnown)
                return new SyntaxErrorException(string.Format("Syntax error at {1}: {0}",
                            description, p.Position), ex);
            else
                return new SyntaxErrorException(string.Format("Syntax error: {0}", description), ex);
        }
    }
}
