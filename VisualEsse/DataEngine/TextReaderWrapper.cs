/*
 * Two adapters give the parser the same Read call: one forwards character reads from a TextReader,
 * the other returns single bytes from a Stream as codes.
 */
using System.IO;

namespace VisualEsse.DataEngine {
	/// <summary>
	/// Summary description for TextReader.
	/// </summary>
	public class TextReaderWrapper : IParserReader 
    {
		public TextReaderWrapper(System.IO.TextReader r)
		{
			reader = r;
		}
        public int Read() {
            return reader.Read();
        }

        protected TextReader reader;
	}

    public class AsciiStreamWrapper : IParserReader
    {
        public AsciiStreamWrapper(System.IO.Stream s)
        {
            stream = s;
        }

        public int Read() {
            // ReadByte returns -1 at end of stream, which matches the end marker of
            // TextReader.Read.
            return stream.ReadByte();
        }

        protected Stream stream;
    }
}
