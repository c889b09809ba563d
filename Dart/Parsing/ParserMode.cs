/*
 * Flags enum whose values are distinct bits, so modes combine with bitwise OR.
 */
using System;

namespace Dart.Parsing
{
    /// <summary>
    /// Language configuration
    /// </summary>
    [Flags]
    public enum ParserMode
    {
        SignedNumbers = 1,
        SingleLineComments = 2,
        MultiLineComments = 4
    }
}
