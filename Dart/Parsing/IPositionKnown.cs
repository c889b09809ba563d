namespace Dart.Parsing
{
    /// <summary>
    /// Contract for parsers that want to notify user where is a syntax error.</summary>
    public interface IPositionKnown
    {
        /// <summary>
        /// Position in the text about which parser is reporting.
        /// </summary>
        int Position { get; }
    }
}
