/*
 * Declares combinable parser option flags (values 1, 2 and 4, joined with bitwise OR) and token
 * kinds numbered from -1 upward.
 */
using System;

namespace VisualEsse.DataEngine
{
    [Flags]
    public enum ParserMode
    {
        SignedNumbers = 0x01, 
        SingleLineComments = 0x02,
        MultiLineComments = 0x04,
    }

    public enum TokenType
    {
        Nothing = -1,
        String1,
        String2,
        Ident,
        Integer,
        Double,
        Char,
        Eof,
    }
}
