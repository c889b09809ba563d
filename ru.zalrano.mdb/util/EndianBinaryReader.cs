using System;
using System.IO;

namespace util
{
	/// <summary>
	/// Byte order of the values in a stream; chunks are written little-endian.
	/// </summary>
	public enum ByteOrder
	{
		LittleEndian
	}

	/// <summary>
	/// Reads binary values in the byte order set in ByteOrder.
	/// </summary>
	public class EndianBinaryReader : BinaryReader
	{
		public EndianBinaryReader(Stream input) : base(input)
		{
		}

		public ByteOrder ByteOrder { get; set; }
	}
}
