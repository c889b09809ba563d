#define	TRACE
#define	DEBUG

using System;
using System.IO;
using System.Runtime.InteropServices;

namespace VisualEsse.DataEngine
{

	/// <summary>
	/// Storage of 2d arrays composed of elements of simple generic type
	/// Currently storind of byte and float types is supported
	/// </summary>

	public class FilteredArrayStorage<T>: IDisposable where T: struct
	{
		// --- Public methods ---

		/// <summary>
		///  Description of the storage's file format:
		///  -----------------------------------------
		///  The following pseudo structure serves to represent
		///  the file format (the storage must start with this "header"):
		///		struct
		///		{
		///			char		Signature[3];
		///			struct
		///			{
		///				int			LengthInChars;
		///				char[]		FullTypeName;
		///			}
		///			int			Width	(must be above zero);
		///			int			Height	(must be above zero);
		///			T[]			Data;
		///		}
		///	This file format is almost appropriate for storing up to billion elements
		///	of elementary type T. We can read or write a piece of arbitrary 2d dimensions.
		///	The user has not to care about parts in file that do not exist - in this case
		///	zero values will be returned.
		/// </summary>
		public	FilteredArrayStorage ( int width, int height, Stream stream )
		{
			if ( width <= 0 || height <= 0 )
				throw new ApplicationException(
					"FilteredArrayStorage: width or height has incorrect value!" );
			this.stream	= stream;
			streamStart	= stream.Position;
			this.width	= width;
			this.height	= height;
			Prepare();
		}   // end of constructor


		/// <summary>
		///  Constructor loads the existing storage
		/// </summary>
		public	FilteredArrayStorage ( Stream stream )
		{
			this.stream	= stream;
			streamStart = stream.Position;
			Parse();
		}   // end of constructor


		/// <summary>
		///  Opens storage with specified dimensions. If the storage's dimensions
		///  do not match the given dimensions or the storage does not exist
		///  then new one is created.
		/// </summary>
		public static FilteredArrayStorage<T> OpenOrCreateStorage (
			int width, int height, Stream stream )
		{
			FilteredArrayStorage<T> store	= null;
			long start	= stream.Position;

			try
			{	// try to load existing storage
				store	= new FilteredArrayStorage<T>( stream );
				if ( width != store.Width || height != store.Height )
					throw new ApplicationException(
						"Trying to open the existing storage with different parameters." );
				return store;
			}
			catch
			{}

			stream.Position	= start;
			return new FilteredArrayStorage<T>( width, height, stream );
		}	// end of OpenOrCreateStorage()


		/// <summary>
		///  This function taks stream's position to the first byte
		///  beyond the storage
		/// </summary>
		public void SeekToEnd ()
		{
			stream.Position	= streamStart + dataStart + width*height*sizeofT;
		}	// end of SeekToEnd()


		public int Width
		{
			get { return width; }
		}


		public int Height
		{
			get { return height; }
		}


		/// <summary>
		/// The function stores values in the form of
		///		data[i,j] = value
		/// starting with (iStart, jStart).
		/// </summary>
		public void Save ( int iStart, int iStride, int jStart, int jStride, T[,] data )
		{
			if ( typeof(T) == typeof(byte) )
			{	// save byte data
				SaveByte( iStart, iStride, jStart, jStride, (byte[,])(object)data );
			}
			else
				throw new ApplicationException(
					"FilteredArrayStorage: unsupported generic data type!" );
		}   // end of Save()


		/// <summary>
		/// The function stores values in the form of
		///		data[i,j] = value
		/// starting with (iStart, jStart).
		/// </summary>
		public void Save ( int i, int jStart, int jStride, T[] data )
		{
			if ( typeof(T) == typeof(byte) )
			{	// save byte data
				SaveByte( i, jStart, jStride, (byte[])(object)data );
			}
			else 
			if ( typeof(T) == typeof(float) )
			{	// save float data
				SaveFloat( i, jStart, jStride, (float[])(object)data );
			}
			else
				throw new ApplicationException(
					"FilteredArrayStorage: unsupported generic data type!" );
		}   // end of Save()


		private void SaveByte ( int i, int jStart, int jStride, byte[] data )
		{
			long start	= streamStart + dataStart + (i*height + jStart)*sizeofT;
			stream.Position	= start;

			if ( jStride == 1 )
			{	// special branch for dense j-stride
				int stop	= data.Length;
				for ( int j = 0;  j < stop;  ++j )
				{
					stream.WriteByte( data[j] );
				}
			}	// end of special branch
			else
			{	// general j-stride
				int stop	= data.Length;
				long jskip	= sizeofT*(jStride - 1);
				for ( int j = 0;  j < stop;  ++j )
				{
					stream.WriteByte( data[j] );
					stream.Seek( jskip, SeekOrigin.Current );
				}
			} 	// end of general j-stride
		}   // end of SaveByte()

		private void SaveFloat ( int i, int jStart, int jStride, float[] data )
		{
			long start	= streamStart + dataStart + (i*height + jStart)*sizeofT;
			stream.Position	= start;

			if ( jStride == 1 )
			{	// special branch for dense j-stride
				int stop	= data.Length;
				for ( int j = 0;  j < stop;  ++j )
				{
					WriteFloat( stream, data[j] );
				}
			}	// end of special branch
			else
			{	// general j-stride
				int stop	= data.Length;
				long jskip	= sizeofT*(jStride - 1);
				for ( int j = 0;  j < stop;  ++j )
				{
					WriteFloat( stream, data[j] );
					stream.Seek( jskip, SeekOrigin.Current );
				}
			} 	// end of general j-stride
		}   // end of SaveFloat()


		private void SaveByte ( int iStart, int iStride, int jStart, int jStride, byte[,] data )
		{
			long start	= streamStart + dataStart + (iStart*height + jStart)*sizeofT;
			stream.Position	= start;

			if ( jStride == 1 )
			{	// dense j-stride
				int iStop	= data.GetLength(0);
				int jStop	= data.GetLength(1);
				long iskip	= sizeofT*iStride*height;
				for ( int i = 0;  i < iStop;  ++i )
				{
					for ( int j = 0;  j < jStop;  ++j )
					{
						stream.WriteByte( data[i,j] );
					}
					if ( i != iStop )
					{
						stream.Position	= start += iskip;
					}
				}
			}
			else
			{	// general j-stride
				int iStop	= data.GetLength(0);
				int jStop	= data.GetLength(1);
				long iskip	= sizeofT*iStride*height;
				long jskip	= sizeofT*(jStride - 1);
				for ( int i = 0;  i < iStop;  ++i )
				{
					for ( int j = 0;  j < jStop;  ++j )
					{
						stream.WriteByte( data[i,j] );
						stream.Seek( jskip, SeekOrigin.Current );
					}
					if ( i != iStop )
					{
						stream.Position	= start += iskip;
					}
				}
			} 	// end of general j-stride
		}   // end of SaveByte()


		/// <summary>
		/// The routine extracts 2D-array starting with (iStart, jStart) in
		/// the form of
		///		x[i,j] = data[iStart + iStride*i, jStart + jStride*j],
		/// where i = 0,1,...,iCount-1,  j = 0,1,...,jCount-1.
		/// </summary>
		public T[,] Load ( int iStart, int iStride, int iCount,
								int jStart, int jStride, int jCount )
		{
			if ( typeof(T) == typeof(byte) )
			{	// load byte data
				return (T[,])(object)LoadByte( iStart, iStride, iCount,
												jStart, jStride, jCount );
			}
			else		
				throw new ApplicationException(
					"FilteredArrayStorage: unsupported generic data type!" );
		}	// end of Load()


		/// <summary>
		/// The function extracts vector data[i,jStart + jStride*j], 
		/// where j = 0,1,...,jCount-1.
		/// Loaded data is permitted to access only sequentially, i.e. the
		/// function composes array x[j] = data[i,jStart + jStride*j].
		/// </summary>
		public T[] Load ( int i, int jStart, int jStride, int jCount )
		{
			if ( typeof(T) == typeof(byte) )
			{	// load byte data
				return (T[])(object)LoadByte( i, jStart, jStride, jCount );
			}
			else 
			if ( typeof(T) == typeof(float) )
			{	// load float data
				return (T[])(object)LoadFloat( i, jStart, jStride, jCount );
			}
			else
				throw new ApplicationException(
					"FilteredArrayStorage: unsupported generic data type!" );
		}	// end of Load()


		private Array LoadByte ( int i, int jStart, int jStride, int jCount )
		{
			byte[] data	= new byte[jCount];
			long start	= streamStart + dataStart + (i*height + jStart)*sizeofT;

			stream.Position	= start;

			if ( jStride == 1 )
			{	// read dense j-stride
				for ( int j = 0;  j < jCount;  ++j )
				{
					data[j]	= (byte)Math.Max( stream.ReadByte(), 0 );
				}
			}
			else
			{	// read non-dense j-stride
				long jskip	= sizeofT*(jStride - 1);
				for ( int j = 0;  j < jCount;  ++j )
				{
					data[j]	= (byte)Math.Max( stream.ReadByte(), 0 );
					stream.Seek( jskip, SeekOrigin.Current );
				}
			}	// end of read non-dense j-stride

			return data;
		}	// end of LoadByte()


		private unsafe void WriteFloat ( Stream s, float f )
		{
			byte b0, b1, b2, b3;
			float	val		= f;
			byte* word		= (byte*)( &val );
			b0				= *word;
			b1				= *(word + 1);
			b2				= *(word + 2);
			b3				= *(word + 3);
			s.WriteByte( b0 );
			s.WriteByte( b1 );
			s.WriteByte( b2 );
			s.WriteByte( b3 );
		}	// end of WriteFloat()


		private unsafe float ReadFloat ( Stream s )
		{
			byte b0, b1, b2, b3;
			float val		= 0;

			b0	= (byte)Math.Max( s.ReadByte(), 0 );
			b1	= (byte)Math.Max( s.ReadByte(), 0 );
			b2	= (byte)Math.Max( s.ReadByte(), 0 );
			b3	= (byte)Math.Max( s.ReadByte(), 0 );

			{
				float*	f		= &val;
				byte* word		= (byte*)( f );
				*word			= b0;
				*(word + 1)		= b1;
				*(word + 2)		= b2;
				*(word + 3)		= b3;
			}

			return val;
		}	// end of ReadFloat()


		private Array LoadFloat ( int i, int jStart, int jStride, int jCount )
		{
			float[] data	= new float[jCount];
			long start		= streamStart + dataStart + (i*height + jStart)*sizeofT;

			stream.Position	= start;
			if ( jStride == 1 )
			{	// read dense j-stride
				for ( int j = 0;  j < jCount;  ++j )
				{
					data[j]	= ReadFloat( stream );
				}
			}
			else
			{	// read non-dense j-stride
				long jskip	= sizeofT*(jStride - 1);
				for ( int j = 0;  j < jCount;  ++j )
				{
					data[j]	= ReadFloat( stream );
					stream.Seek( jskip, SeekOrigin.Current );
				}
			}	// end of read non-dense j-stride

			return data;
		}	// end of LoadFloat()


		private Array LoadByte ( int iStart, int iStride, int iCount,
									int jStart, int jStride, int jCount )
		{
			byte[,] data	= new byte[iCount,jCount];
			long start		= streamStart + dataStart + (iStart*height + jStart)*sizeofT;

			stream.Position	= start;

			if ( jStride == 1 )
			{	// read dense j-stride
				long iskip	= sizeofT*iStride*height;
				for ( int i = 0;  i < iCount;  ++i )
				{
					for ( int j = 0;  j < jCount;  ++j )
					{
						data[i,j]	= (byte)Math.Max( stream.ReadByte(), 0 );
					}
					if ( i != iCount )
					{
						stream.Position	= start += iskip;
					}
				}
			}
			else
			{	// read non-dense j-stride
				long iskip	= sizeofT*iStride*height;
				long jskip	= sizeofT*(jStride - 1);
				for ( int i = 0;  i < iCount;  ++i )
				{
					for ( int j = 0;  j < jCount;  ++j )
					{
						data[i,j]	= (byte)Math.Max( stream.ReadByte(), 0 );
						stream.Seek( jskip, SeekOrigin.Current );
					}
					if ( i != iCount )
					{
						stream.Position	= start += iskip;
					}
				}
			}	// end of read non-dense j-stride

			return data;
		}	// end of LoadByte()

		// --- Private methods ---

		// Writes the header of a new storage
		private void Prepare ()
		{	stream.Seek( streamStart, SeekOrigin.Begin );
			BinaryWriter writer	= new BinaryWriter( stream );
			writer.Write( Signature.ToCharArray() );
			writer.Write( typeof(T).FullName );
			writer.Write( width );
			writer.Write( height );
			dataStart	= stream.Position;
		}	// end of Prepare()


		private void Parse ()
		{
			stream.Seek( streamStart, SeekOrigin.Begin );
			BinaryReader reader	= new BinaryReader( stream ); 
			char[] sign			= reader.ReadChars( Signature.Length );
			if ( Signature.CompareTo( new string( sign ) ) != 0 )
				throw new ApplicationException(
					"FilteredArrayStorage: the signature is missing or incorrect!" );
			string type			= reader.ReadString();
			if ( type != typeof(T).FullName )
				throw new ApplicationException(
					"FilteredArrayStorage: the storage cannot be used for the element type other than it has been created for!" );
			width				= reader.ReadInt32();
			height				= reader.ReadInt32();
			if ( width <= 0 || height <= 0 )
				throw new ApplicationException(
					"FilteredArrayStorage: width or height has incorrect value!" );
			dataStart	= stream.Position;
		}	// end of Parse()


		public void Dispose ()
		{
			if ( stream != null ) { stream.Dispose(); stream = null; }
		}	// end of Dispose()


		// --- Private data ---
		private const string		Signature							= "FAS";
		private int					width								= 0;
		private int					height								= 0;
		private Stream				stream								= null;
		private long				streamStart							= -1;
		private long				dataStart							= -1;
		private long				sizeofT								=
										Marshal.SizeOf( typeof(T) );
	}	// end of class FilteredArrayStorage

}	// end of namespace VisualEsse.DataEngine
