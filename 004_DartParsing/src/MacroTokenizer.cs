using System;

namespace Dart.Parsing
{
  public enum TokenType
  {
      Nothing = -1,     // must be negative!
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

  [Flags]
  public enum ParserMode
  {
    SignedNumbers      = 0x0001,  //< signed numbers
    SingleLineComments = 0x0002,  //< single-line comments (#)
    MultiLineComments  = 0x0004,  //< multi-line comments (/* */)
  };
}
