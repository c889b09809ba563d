using System;

namespace VisualEsse.DataEngine
{
	/// <summary>
	/// Summary description for ParserException.
	/// </summary>
	public class ParserException : ApplicationException
	{
		public ParserException(string message) : base(message)
		{
		}

		public ParserException()
		{
		}
	}
}
