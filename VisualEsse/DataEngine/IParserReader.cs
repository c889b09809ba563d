/*
 * Declares a character source: Read returns the next character code.
 */
namespace VisualEsse.DataEngine
{
	public interface IParserReader
	{
		int Read();
	}
}
