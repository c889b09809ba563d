namespace Dart.Parsing
{
    using System.IO;

    /// <summary>
    /// Tokenizer of the macro language; the token and character layers are those of <see cref="Parser"/>.
    /// </summary>
    public class MacroParser : Parser
    {
        public MacroParser(ParserInput r) :
            base(r) { }

        public MacroParser(TextReader r) :
            base(r) { }

        public MacroParser(Stream s) :
            base(s) { }

        public MacroParser(string s) :
            base(s) { }
    }
}
