namespace Dart.Parsing 
{
    using System;

    public class ParserException: ApplicationException
    {
        public ParserException(string message) :
            base(message) 
        {
        }

        public ParserException()
        {
        }

        public static ParserException Create(MacroParser p, string message) 
        {
            if (p.PositionKnown)
                return new ParserException(string.Format("{0} (at char {1})", message, p.Position));
            else
                return new ParserException(message);   
        }
    }
}
