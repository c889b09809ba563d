namespace Dart.Parsing
{
  /// <summary>
  /// Interface to indicate and expose positions of something.
  /// </summary>
  public interface IPositionKnown
  {
    /// <summary>
    /// gets the start position
    /// </summary>
    int Position { get; } 
  }
}
