/*
 * Kinds of token a parse can yield. Nothing is -1, and the rest number upward from 0.
 */
using System;

namespace Dart.Parsing
{
    /// <summary>
    /// Determines the parse result
    /// </summary>
    public enum TokenType
    {
        Nothing = -1,
        String1,
        String2,
        Ident,
        Integer,
        Double,
        DateTime,
        TimeSpan,
        Delimiter,
        Operator,
        Eof
    }
}
