using System;
using System.Drawing;
using System.Collections.Generic;

namespace VisualEsse.DataEngine
{
	/// <summary>
	///  Class stores arrays
	/// </summary>
	
	internal class ArrayStorage : System.IDisposable
	{
		// --- Public methods ---
		
		/// <summary>
		/// Constructor takes a stream parameter with data which is to open 
		/// and define main class properties
		///  stream - stream to store array
		///  param width - width of array
		///  param height - height of array
		/// </summary>		
		public ArrayStorage( System.IO.Stream stream, int width, int height )
		{
			m = width;
			n = height;
			this.stream = stream;
			partWidth = (width + partsW - 1) / partsW;
			partHeight = (height + partsH - 1) / partsH;
			LoadHeader();
		}
		
		/// <summary>
		/// Load the fixed signature and other storage descriptors including presence flags
		/// </summary>
		private void LoadHeader()
		{
			System.IO.BinaryReader sr = Reader;
			sr.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
			presentedParts.Initialize();
			try
			{
				string str = new string( sr.ReadChars( signature.Length ) );
				int fileW = sr.ReadInt32();
				int fileH = sr.ReadInt32();
				int fileArrW = sr.ReadInt32();
				int fileArrH = sr.ReadInt32();
				if (	str != signature ||
						fileW != partsW || fileH != partsH ||
						fileArrW != m || fileArrH != n )
				{
					throw new Exception();
				}
				for ( int i = 0;  i < partsW;  ++i )
				{
					for ( int j = 0;  j < partsH;  ++j )
					{   
						presentedParts[i,j] = sr.ReadBoolean();
					}						
				}
			}
			catch
			{
				System.IO.BinaryWriter sw = Writer;
				sw.Seek(0, System.IO.SeekOrigin.Begin);
				sw.Write( signature.ToCharArray() );
				sw.Write( partsW );
				sw.Write( partsH );
				sw.Write( m );
				sw.Write( n );
				for ( int i = 0;  i < partsW;  ++i )
				{
					for ( int j = 0;  j < partsH; ++j )
					{   
						sw.Write( presentedParts[i,j] = false );
					}
				}   
			}	// end of updating or creation storage

		}	// end of LoadHeader()

		
		///<summary>
		///  Method stores array fragment. Maximal saving area coresponds to the partitioning.
		///  The client should handle pieces of partitioned array one by one.
		///  In the cuse of misaligned part of data coming for store, we do nothing.
		///  Data should be saved during one fragment at most
		///
		///  public method params:
		///  param i - index of the upper lefr corner of the data piece
		///  param j - index of the upper lefr corner of the data piece
		///  param data - storing data
		///</summary>   
		public void SaveData( int i, int j, double [,] data )
		{
			int x1, y1;
			GetPartContains( i, j, out x1, out y1 );
			int x2, y2;
			GetPartContains(
				i + data.GetLength(0) - 1,
				j + data.GetLength(1) - 1,
				out x2, out y2 );

			int arrayOffsetX = x1 * partWidth - i;
			int arrayOffsetY = y1 * partHeight - j;
			
			for ( int pi = x1; pi <= x2; pi++ )
			{
				for( int pj = y1; pj <= y2; pj++, arrayOffsetY += partHeight )
				{
					if ( presentedParts[pi,pj]	||
						 pi == x1 && (double)i / (double)partWidth != x1	||
						 pj == y1 && (double)j / (double)partHeight != y1	||
						 pi == x2 && i + data.GetLength(0) != Math.Min( (x2 + 1) * partWidth, m )	||
						 pj == y2 && j + data.GetLength(1) != Math.Min( (y2 + 1) * partHeight, n )	)
						continue;					
					SavePart( pi, pj, arrayOffsetX, arrayOffsetY, data );
				}
				arrayOffsetY = y1 * partHeight - j;
				arrayOffsetX += partWidth;
			}
		}   // end of SaveData()
		
		
		/// <summary>
		///  Method loads an array fragment. There is no restriction on the area of the array
		///  fragment. Only areas with 0 coordinats or lengths will be increased to partitioning
		///  lines at default. 
		///  If loaded piese is misaligned to partion pieces, piese smaller misalignment will 
		///  be increased
		///
		///  public method params:
		///  param i, j - indexes of the upper left corner of data ( 0 for i > height )
		///  param width - width of the loading piece
		///  param height - height of the loading pieceth
		/// </summary>
		public double[,] LoadData( int i, int j, int width, int height )
		{
			double[,] data = new double[width, height];
			double[,] part = new double[partWidth, partHeight];

			int x1, y1;
			GetPartContains( i, j, out x1, out y1 );
			int x2, y2;
			GetPartContains( i + width - 1, j + height - 1, out x2, out y2 );
			
			int arrayOffsetX = 0;
			int arrayOffsetY = 0;
			int inPartOffsetX = 0;
			
			for ( int pi = x1; pi <= x2; pi++ )
			{
				for( int pj = y1; pj <= y2; pj++ )
				{
					if ( !presentedParts[pi,pj] )
						throw new Exception("ArrayStorage: some parts of requested data are not presented in the storage");

					LoadPart( pi, pj, part );
					inPartOffsetX = 0;
				
					int topX = partWidth;
					if ( pi == x1 )
						inPartOffsetX = i - pi * partWidth;
					if ( pi == x2 )
						topX = i + width - pi * partWidth;
				
					int inPartY, topY;
					inPartY = 0;
					topY = partHeight;
					if ( pj == y1 )
						inPartY = j - pj * partHeight;
					if ( pj == y2 )
						topY = j + height - pj * partHeight;
				
					for ( ; inPartY < topY; inPartY++, arrayOffsetY++ )
					{
						for ( int dataX = arrayOffsetX, x = inPartOffsetX;
									x < topX;
									x++, dataX++ )
							data[dataX, arrayOffsetY] = part[ x, inPartY ];
					}
				}
				arrayOffsetY = 0;
				arrayOffsetX += partWidth - inPartOffsetX;
			}
			return data;
		} // end of LoadData()

		
		/// <summary>
		/// Method stores the partition fragment to the store
		/// Fragment is defined by elements  j for which
		/// 0 <= j <= partWidth && 0 <= j <= partHeight,
		/// partition properties in existing store are ignored
		///
		/// Method params: 
		///  public:
		///  param pi - index horizontal part number
		///  param pj - index vertical part number
		///  param data - array to store
		///  protected:
		///  param i - horizontal array storing offset
		///  param j - vertical array storing offset
		/// </summary>
		private void SavePart( int pi, int pj, int i, int j, double[,] data )
		{
			System.IO.BinaryWriter bw = Writer;
			SeekToPart( pi, pj, bw.BaseStream );
			double[,] part = new double[ partWidth, partHeight ];
			for ( int x = 0; x < partWidth; x++, i++ )
			{
				for ( int y = 0, tempJ = j; y < partHeight; y++, tempJ++ )
				{
					if ( i < data.GetLength(0) && tempJ < data.GetLength(1) )
						part[x, y] = data[i, tempJ];
					bw.Write(part[x, y]);
				}
			}
			presentedParts[pi, pj] = true;
			bw.Seek(preheaderSize + pi * partsH + pj, System.IO.SeekOrigin.Begin);
			bw.Write(true);
			
			if ( loadedParts == null )
			{
				loadedParts = new object[partsW, partsH];
			}
			loadedParts[pi, pj] = part;
		}	// end of SavePart()
		
		
		/// <summary>
		/// Method loads the partition fragment in the store
		/// Fragment is defined by elements  j for which 
		/// 0 <= j <= partWidth && 0 <= j <= partHeight,
		/// partition properties in existing store are ignored
		///
		/// Method attributes:
		/// param pi - index horizontal part number
		/// param pj - index verrical part number
		/// param destArray - array to save fragment in
		/// </summary>
		private void LoadPart( int pi, int pj, double[,] destArray )
		{
			if ( loadedParts != null && loadedParts[pi, pj] != null )
			{
				double[,] tempArray = (double[,])loadedParts[pi, pj];
				for ( int id = 0;  id < partWidth;  ++id )
				{
					for ( int jd = 0;  jd < partHeight;  ++jd )
					{
						destArray[id, jd] = tempArray[id, jd];
					}
				}
			}
			else
			{
				System.IO.BinaryReader br = Reader;
				SeekToPart( pi, pj, br.BaseStream );
				for ( int id = 0;  id < partWidth;  ++id )
				{
					for ( int jd = 0;  jd < partHeight;  ++jd )
					{
						destArray[id, jd] = br.ReadDouble();
					}
				}
			}
		}	// end of LoadPart()
		
		
		/// <summary>
		/// Open stream with corresponding parameters and position it on
		/// corresponding file piece
		/// param pi - number of part according of width
		/// param pj - number of part according of height
		/// param s - stream to load data
		/// </summary>
		private void SeekToPart( int pi, int pj, System.IO.Stream s )
		{
			s.Seek(
				headerSize + sizeof(double) * ( partHeight * partWidth * (partsH * pi + pj) ),
				System.IO.SeekOrigin.Begin );
		}
		
		
		/// <summary>
		/// These properties make sure, that there is an objects to read/write from stream
		/// </summary>
		private System.IO.BinaryWriter Writer
		{
			get
			{
				if ( writer == null )
				{
					writer = new System.IO.BinaryWriter( stream );		
				}
				return writer;
			}
		}
		
		private System.IO.BinaryReader Reader
		{
			get
			{
				if ( reader == null )
				{
					reader = new System.IO.BinaryReader( stream );		
				}
				return reader;
			}
		}
		
		/// <summary>
		///  Method defines the list of missing parts for given piese
		///
		///  params:
		///  i - upper left corner of the piese of interest
		///  j - upper left corner of the piese of interest
		///  width - width of the piese
		///  height - height of the piese
		/// </summary>
		public List<Rectangle> GetUnpresentedBoundingBoxes( int i, int j, int width, int height )
		{
			List<Rectangle> boundingBoxes = null;
			int x1, y1;
			GetPartContains( i, j, out x1, out y1 );
			int x2, y2;
			GetPartContains( i + width - 1, j + height - 1, out x2, out y2 );
			for ( int pi = x1; pi <= x2; pi++ )
			{
				for( int pj = y1; pj <= y2; pj++ )
				{
					if ( !presentedParts[pi,pj] )
					{
						if ( boundingBoxes == null )
						{
							boundingBoxes = new List<Rectangle>( preheaderSize );
						}
						boundingBoxes.Add( GetRectangleForPart( pi, pj ) );
					}
				}
			}
			return boundingBoxes;
		}
		
		/// <summary>
		///  Method generaetes rectangle corresponding to the piese
		/// </summary>
		private Rectangle GetRectangleForPart( int pi, int pj )
		{
			return new Rectangle( pi * partWidth, pj * partHeight,
									Math.Min( partWidth, m - pi * partWidth ),
									Math.Min( partHeight, n - pj * partHeight ) );			
		}
		
		/// <summary>
		/// Method defined indexes of piese which contains element i
		/// </summary>
		private void GetPartContains( int i, int j, out int partI, out int partJ )
		{
			partI = (int) Math.Floor( (double) i / (double) partWidth );
			partJ = (int) Math.Floor( (double) j / (double) partHeight );
		}
		
		public void Dispose()
		{
			if ( stream != null ) { stream.Dispose(); stream = null; }
		}
		
		
		// --- Private data ---
		
		/// <summary>
		/// After subsequent partition we want to avoid pieces of array with sizes less than const
		/// We have set therefore the following partitioning values
		/// </summary>
		private const string signature = "AS";
		private const int signatureLength = 2;
		protected const int partsW = 6;
		protected const int partsH = 3;
		private const int preheaderSize = signatureLength + sizeof(int)*4;
		private const int headerSize = preheaderSize + partsW * partsH;
		
		protected int m;
		protected int n;
		private int partWidth;
		private int partHeight;
		
		private System.IO.Stream stream;
		private System.IO.BinaryReader reader;
		private System.IO.BinaryWriter writer;
		private bool[,] presentedParts = new bool[partsW, partsH];
		private object [,] loadedParts = null;
	}	// end of class ArrayStorage
	
}	// end of namespace VisualEsse.DataEngine
