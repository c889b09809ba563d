namespace VisualEsse.DataEngine
{
	using System;
	using System.Runtime.Remoting.Messaging;
	using System.Threading;
	using Microsoft.DirectX;
	using Microsoft.DirectX.Direct3D;
	using VisualEsse.DataEngine.Types;
	using WorldWind;

	/// <summary>
	/// Tile of a <see cref="VisualEsse.DataEngine.GeoMappedImage"/> object
	/// This class used Microsoft.DirectX (Direct 3D) as its graphical engine.
	/// It implements the IDisposable interface, so clients must call
	/// <see cref="Dispose()"/> when a <see cref="GeoMappedTile"/> object is not needed anymore
	/// (releases resources).
	/// This object ignores <see cref="WorldWind.DrawArgs.WorldCamera.Altitude"/>.
	/// </summary>
	public class GeoMappedTile : IDisposable
	{
		/// true if the tile is transparent (satellite images)
		private bool transparent = true;
		/// number of points representing each edge of the tile
		protected readonly int texWidth = 256;
		protected readonly int texHeight = 256;
		/// number of directly computed samples on each tile's edge
		protected readonly int samplesWidth = 5;
		protected readonly int samplesHeight = 5;
		/// level of this tile
		private int level;
		/// max subdivision level
		private int maxLevel = Int32.MaxValue;
		/// left bottom corner of the tile
		protected double2 pLB;
		/// right top corner of the tile
		protected double2 pRT;
		/// maximum number of simultaneous data retrievals
		private static int dataRetrievals = 0;
		private const int maxDataRetrievals = 1;

		/// true if the object has been initialized
		private bool initialized = false;
		/// drawing perameters
		private DrawArgs drawArgs;
		/// true if the data is being loaded
		protected bool isLoading = false;
		/// tile data (might be loaded asynchronously)
		protected TileData tileData;
		/// size of the texture
		private SurfaceDescription texSurface;
		/// data container
		private IGeoMappedImage<byte> tileDataSource;
		/// bounding box for intesection test with current frustum
		private BoundingBox boundingBox;
		/// radius of the sphere the tile represents
		private double radius;
		/// children of this tile (after the level of this tile is
		/// sufficiently high)
		protected GeoMappedTile[] children;
		/// divisions of this tile
		private int divX = 2;
		private int divY = 2;
		private IAsyncResult asyncLoadResult;
		private double west = 0;
		private double east = 0;
		private double north = 0;
		private double south = 0;
		
		private Vector3 normal;

		/// <summary>
		/// asynchronous delegate for retrieving tile data
		/// </summary>
		delegate TileData TileDataRetrieval(double2 pLeftBottom, double2 pRightTop);
		/// structure containing geometry and texture of the tile, plus current
		/// intersection with the camera's frustum and level sufficiency flags
		protected struct TileData
		{
			public Texture texture;
			/// children tile data: quantization vertex layout
			public CustomVertex.PositionTextured[][] childrenVertices;
			/// children tile data: indecies of the vertices for triangle list
			public short[][] childrenIndices;
			/// disposes all children and the object
			public void Dispose()
			{
				if(texture != null)
				{
					texture.Dispose();
					texture = null;
				}
				childrenIndices = null;
				childrenVertices = null;
			}
		}

		/// <summary>
		/// constructs a geo-mapped tile of the geo-mapped image
		/// </summary>
		/// <param name="tileDataSource">supplies all necessary data (imagery)</param>
		/// <param name="pLeftBottom">left bottom corner of the tile in source coordinate system</param>
		/// <param name="pRightTop">right top corner of the tile in source coordinate system</param>
		/// <param name="level">level of this tile</param>
		public GeoMappedTile(IGeoMappedImage<byte> tileDataSource, double2 pLeftBottom,
			double2 pRightTop, int level)
		{
			pRT = pRightTop;
			pLB = pLeftBottom;
			this.level = level;
			this.tileDataSource = tileDataSource;
			children = new GeoMappedTile[divX * divY];
		}

		/// <summary>
		/// equatorial radius of the sphere or spheroid (WGS84)
		/// </summary>
		public float Radius
		{
			get { return (float)radius; }
			set { radius = value; }
		}

		/// <summary>
		/// true if the tile is transparent
		/// </summary>
		public bool Transparent
		{
			get
			{
				return transparent;
			}
			set
			{
				transparent = value;
				if(children != null)
				{
					foreach(GeoMappedTile gmt in children)
					{
						if(gmt != null) gmt.Transparent = value;
					}
				}
			}
		}

		/// <summary>
		/// level of this tile
		/// </summary>
		public int Level
		{
			get { return level; }
		}

		/// <summary>
		/// makes the tile sub-divide to this level
		/// </summary>
		public int MaxLevel
		{
			get { return maxLevel; }
			set
			{
				if(value < 0) throw new System.ArgumentOutOfRangeException("MaxLevel");
				if(value == maxLevel) return;
				maxLevel = value;
				if(level == maxLevel
					&& children != null && children[0] != null)
					for(int i = 0; i < children.Length; i++)
					{
						children[i].Dispose();
						children[i] = null;
					}
				else if(children != null)
					foreach(GeoMappedTile gmt in children)
					{
						if(gmt != null) gmt.MaxLevel = value;
					}
			}
		}

		/// <summary>
		/// Lazily initializes parameters for rendering (after aquiring DrawArgs)
		/// </summary>
		/// <param name="drawArgs"></param>
		public void Initialize(DrawArgs drawArgs)
		{
			if(radius == 0)
				radius
					= drawArgs.CurrentWorld.EquatorialRadius*1.002;
			
			initialized = true;

			this.drawArgs = drawArgs;
		}

		/// <summary>
		/// determines if this tile is visible at all
		/// taking into account the current frustum
		/// </summary>
		/// returns true if this tile intersects the current frustum
		/// <returns></returns>
		public bool IsVisible()
		{
			if(boundingBox == null) MakeBoundingBox();
			
			// check if this tile is visible from the camera
			Vector3 camPos = drawArgs.WorldCamera.Position;
			camPos.Normalize();
			double eyeDotTile = camPos.X * normal.X
				+ camPos.Y * normal.Y
				+ camPos.Z * normal.Z;
			return drawArgs.WorldCamera.ViewFrustum.Intersects(boundingBox)
				&& (eyeDotTile > 0.2);
		}

		/// <summary>
		/// draws the tile on the screen
		/// Should be called at every frame for all root tiles
		/// </summary>
		/// <param name="drawArgs">DrawArgs passed from parent WorldWindow</param>
		/// <returns></returns>
		/// returns false if the tile needs to be drawn again
		/// returns true if the tile is either fully rendered or transparent
		/// (and its subdivision level is higher or MaxLevel is reached)
		public bool Render(DrawArgs drawArgs)
		{
			if(!initialized) Initialize(drawArgs);
			if(isLoading) HandleLoadTileData();
			if(!IsVisible()) return true;

			try
			{
				if(tileData.texture == null || isLoading)
				{
					HandleLoadTileData();
					return false;
				}
				bool childRenderComplete;
				bool levelIsSufficient = true;

				for(int i = 0; i < children.Length; i++)
				{
					GeoMappedTile child = children[i];
					childRenderComplete = false;

					bool sufficient = SufficientLevelFor(i);
					levelIsSufficient &= sufficient;
					if(!sufficient && maxLevel > level)
					{
						if(child == null)
						{
									ComputeChildren();
							child = children[i];
						}
						childRenderComplete = child.Render(drawArgs);
					}
					if(!childRenderComplete)
						DrawChildRegion(i);
				}
				if(levelIsSufficient)
				{
					for(int i = 0; i < children.Length; i++)
					{
						if(children[i] != null)
						{
							children[i].Dispose();
							children[i] = null;
						}
					}
				}
				return true;
			}
			catch(ThreadAbortException)
			{
			}
			catch(Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// initalizes devise states
		/// </summary>
		private void InitializeDeviceStates()
        {
            drawArgs.device.VertexFormat = CustomVertex.PositionTextured.Format;
            drawArgs.device.TextureState[0].AlphaOperation = TextureOperation.Modulate;
            drawArgs.device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
            drawArgs.device.TextureState[0].ColorOperation = TextureOperation.Modulate;

            drawArgs.device.TextureState[1].ColorOperation = TextureOperation.Disable;
            drawArgs.device.TextureState[1].AlphaOperation = TextureOperation.Disable;

            drawArgs.device.RenderState.ZBufferEnable = true;
            drawArgs.device.SamplerState[0].MinFilter = TextureFilter.Linear;
            drawArgs.device.SamplerState[0].MagFilter = TextureFilter.Linear;

            drawArgs.device.SamplerState[0].AddressU = TextureAddress.Clamp;
            drawArgs.device.SamplerState[0].AddressV = TextureAddress.Clamp;
		}
		/// <summary>
		/// draws ith child region of this tile
		/// </summary>
		/// <param name="i"></param>
		private void DrawChildRegion(int i)
		{
			InitializeDeviceStates();
			drawArgs.device.SetTexture(0, tileData.texture);
			CustomVertex.PositionTextured[] vertices = tileData.childrenVertices[i];
			short[] indices = tileData.childrenIndices[i];

			drawArgs.device.DrawIndexedUserPrimitives(PrimitiveType.TriangleList, 0, vertices.Length,
				indices.Length / 3, indices, true, vertices);
		}
		/// <summary>
		/// determines if level of this tile suffices to represent the ith child
		/// of it
		/// considers child in worst conditions - as a tile of the same size as
		/// this tile
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		/// returns true if this tile viewed through the first triangle of the ith child
		/// has texture coordinates density greater than texture width and height (for both
		/// 1st and last triangles of the child)
		private bool SufficientLevelFor(int i)
		{
			///size of the current imagery image (same as this tile size)
			int W = texSurface.Width, H = texSurface.Height;

			CustomVertex.PositionTextured[] vertices = tileData.childrenVertices[i];
			short[] indices = tileData.childrenIndices[i];
			int last = indices.Length;
			// should be at least 3 triangles
			if(!IsTriangleSufficient(W, H, vertices[indices[0]], vertices[indices[1]], vertices[indices[2]]))
				return false;
			if(!IsTriangleSufficient(W, H, vertices[indices[last - 3]],
				vertices[indices[last - 2]], vertices[indices[last - 1]]))
				return false;
			return true;
		}
		/// <summary>
		/// determines if triangle is sufficiently large in restrict sense od @ see SufficientLevelFor
		/// </summary>
		/// <param name="W">width of this tile</param>
		/// <param name="H">height of this tile</param>
		/// <param name="t1">1st vertex of triangle</param>
		/// <param name="t2">2nd vertex of triangle</param>
		/// <param name="t3">3rd vertex of triangle</param>
		/// <returns></returns>
		/// returns true if texture coordinates of the triangle vertices imply
		/// perspective-projected width and height of this tile texture greater or equal
		/// than W and H correspondingly
		private bool IsTriangleSufficient(int W, int H,
			CustomVertex.PositionTextured t1,
			CustomVertex.PositionTextured t2,
			CustomVertex.PositionTextured t3)
		{
			double st1 = t1.Tu, tt1 = t1.Tv;
			double st2 = t2.Tu, tt2 = t2.Tv;
			double st3 = t3.Tu, tt3 = t3.Tv;
			Vector3 t1p = drawArgs.WorldCamera.Project(t1.Position);
			Vector3 t2p = drawArgs.WorldCamera.Project(t2.Position);
			Vector3 t3p = drawArgs.WorldCamera.Project(t3.Position);
			double x1 = t1p.X, y1 = t1p.Y;
			double x2 = t2p.X, y2 = t2p.Y;
			double x3 = t3p.X, y3 = t3p.Y;
			double idet = 1/((x2-x1)*(y3-y1)-(x3-x1)*(y2-y1));
			double idet2 = 1/((y2-y1)*(x3-x1)-(y3-y1)*(x2-x1));
			double duds = ((st2-st1)*(y3-y1)-(st3-st1)*(y2-y1))*idet;
			double dvds = ((st2-st1)*(x3-x1)-(st3-st1)*(x2-x1))*idet2;
			double dudt = ((tt2-tt1)*(y3-y1)-(tt3-tt1)*(y2-y1))*idet;
			double dvdt = ((tt2-tt1)*(x3-x1)-(tt3-tt1)*(x2-x1))*idet2;

			double du = System.Math.Max(System.Math.Sqrt(duds*duds + dvds*dvds),
				System.Math.Sqrt(dudt*dudt + dvdt*dvdt));
			return du*W >= 1 && du*H >= 1;
		}
		/// <summary>
		/// either checks if the data loading is complete or initiates it
		/// </summary>
		private void HandleLoadTileData()
		{
			if(isLoading)
			{
				if(asyncLoadResult != null && asyncLoadResult.IsCompleted)
				{
					LoadComplete(asyncLoadResult);
					asyncLoadResult = null;
				}
				return;
			}
			Interlocked.Increment(ref dataRetrievals);
			if(dataRetrievals > maxDataRetrievals)
			{
				Interlocked.Decrement(ref dataRetrievals);
				return;
			}
			isLoading = true;
			TileDataRetrieval tdr = new TileDataRetrieval(GetTileData);
			asyncLoadResult = tdr.BeginInvoke(pLB, pRT, 
				new AsyncCallback(
				delegate(IAsyncResult ar)
				{
					Interlocked.Decrement(ref dataRetrievals);
                    return;
				}), null);
		}
		/// <summary>
		/// async load is complete; this method is called when load is finished
		/// </summary>
		/// <param name="ar">the result of asyn load</param>
		private void LoadComplete(IAsyncResult ar)
		{
			lock(this)
			{
				isLoading = false;
				AsyncResult asyncState = ar as AsyncResult;
				TileDataRetrieval ts = (TileDataRetrieval)asyncState.AsyncDelegate;
				try
				{
					tileData = ts.EndInvoke(ar);
					texSurface = tileData.texture.GetSurfaceLevel(0).Description;
				}
				catch(Exception ex)
				{
					tileData.texture = null;
					System.Diagnostics.Trace.WriteLine("GeoMappedTile: couldn't build a texture: " + ex.Message);
				}
			}
		}
		/// <summary>
		/// reads the imagery data and constructs a texture from it
		/// </summary>
		/// <param name="pLB">left bottom corner of the tile in source coordinate system</param>
		/// <param name="pRT">right top corner of the tile in source coordinate system</param>
		/// <returns></returns>
		private unsafe TileData GetTileData(
			double2 pLB, double2 pRT)
		{
			if(!Initialized) throw new ApplicationException("Tile has not been initialized");
			byte[,] source = tileDataSource.GetImagery(pLB, pRT, texWidth, texHeight);
			
			// Create a 32-bit per pixel uncompressed texture
			int wTex, hTex;
			hTex = source.GetLength(0);
			wTex = source.GetLength(1);
			Texture tex = new Texture(drawArgs.device,
				wTex, hTex, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);

			// Lock the texture rectangle and set the pitch
			int pitch;
			// Grab the memory stream
			GraphicsStream gs = tex.LockRectangle(0, LockFlags.None, out pitch);

			byte v;
			//write 32 bit data to the texture
			int height = source.GetLength(0), width = source.GetLength(1);
			int ibase = 0;
			int pos = 0;
			byte* data = (byte*)gs.InternalDataPointer;
			for(int i = 0; i < height; i++)
			{
				pos = ibase;
				for(int j = 0; j < width; j++)
				{
					v = source[i, j];
					data[pos++] = v;//R
					data[pos++] = v;//G
					data[pos++] = v;//B
					if(transparent)
					{
						byte w = (byte)System.Math.Min(255, 192 + (v>>2));//A
						data[pos++] = w;
					}
					else
					{
						data[pos++] = 255;
					}
				}
				ibase += pitch;
			}
			tex.UnlockRectangle(0);


			// Get the coordinate mapping
			GeoPoint[,] mapping = tileDataSource.GetMapping(pLB, pRT,
				samplesWidth * divX + 1, samplesHeight  * divY+1);
			double dx = 1.0/(mapping.GetLength(1) - 1);
			double dy = 1.0/(mapping.GetLength(0) - 1);
			//Iterate over the divisions along x and z axis
			double dx_division = 1.0/divX;
			double dy_division = 1.0/divY;
			CustomVertex.PositionTextured[][] childrenVertices
				= new CustomVertex.PositionTextured[children.Length][];
			short[][] childrenIndices
				= new short[children.Length][];
			int numVertices = (samplesHeight + 1) * (samplesWidth + 1);
			int numIndices = 6 * samplesWidth * samplesHeight;
			// Loop through the divisions and build the geometry of the children
			for(int x = 0, child_ind = -1; x < divX; x++)
			{
				/// region over x
				int offsetx = x * samplesWidth;
				for(int y = 0 ; y < divY; y++)
				{
					/// region over y
					int offsety = y * samplesHeight;
					child_ind++;/// index of the new child

					CustomVertex.PositionTextured[] vertices = new CustomVertex.PositionTextured[numVertices];
					childrenVertices[child_ind] = vertices;
					short[] indices = new short[numIndices];
					childrenIndices[child_ind] = indices;

					int index = 0;

					// Create each individual point in the grid
					for(int row = y * samplesHeight; row <= samplesHeight + y * samplesHeight; row++)
					{
						// Create each point region in a row
						for(int u = x * samplesWidth; u <= samplesWidth + x * samplesWidth; u++)
						{
							Vector3d point = GeoPoint.ToCartesian(mapping[row, u], (float)radius);
							CustomVertex.PositionTextured temp = new CustomVertex.PositionTextured();
							temp.X = (float)point.x;
							temp.Y = (float)point.y;
							temp.Z = (float)point.z;
							temp.Tu = (float)(u * dx);
							temp.Tv = (float)(row * dy);
							// Add the vertex
							vertices[index++] = temp;
						}
					}//for row

					// Loop through and build the indices
					int h = 0;
					int rowIndex = 0;
					for(int j = 0; h < numIndices; j++)
					{
						for (int i = 0; i < samplesWidth && h < numIndices; i++)
						{
							indices[h++] = (short)rowIndex;   // TOP/Left --> TopLeftInMeshBoundaries
							indices[h++] = (short)(rowIndex + samplesWidth + 2);  // TOP/RIGHT/BOT/LEFT
							indices[h++] = (short)(rowIndex + samplesWidth + 1);  // BOT/RIGHT
							indices[h++] = (short)rowIndex;   // TOP/Left --> TopLeftInMeshBoundaries
							indices[h++] = (short)(rowIndex + 1); // TOP/RIGHT --> TopLeftInMeshBoundaries
							indices[h++] = (short)(rowIndex + samplesWidth + 2);  // TOP/RIGHT/BOT/LEFT
							rowIndex++;
						}
						rowIndex++;
					}//for(indices)

				}//for y
			}//for x
			
			tileData = new TileData();
			tileData.texture = tex;
			tileData.childrenIndices = childrenIndices;
			tileData.childrenVertices = childrenVertices;
			return tileData;
		}
		/// <summary>
		/// makes the bounding box of the tile
		/// </summary>
		private void MakeBoundingBox()
		{
			GeoPoint[,] mapping = tileDataSource.GetMapping(pLB, pRT, 2, 2);
			GeoPoint mpLB, mpLT, mpRB, mpRT;
			mpLB = mapping[0, 0];
			mpLT = mapping[0, 1];
			mpRB = mapping[1, 0];
			mpRT = mapping[1, 1];
			west = Min(mpLB.Longitude, mpRB.Longitude, mpLT.Longitude, mpRT.Longitude);
			east = Max(mpLB.Longitude, mpRB.Longitude, mpLT.Longitude, mpRT.Longitude);
			south = Min(mpLB.Latitude, mpRB.Latitude, mpLT.Latitude, mpRT.Latitude);
			north = Max(mpLB.Latitude, mpRB.Latitude, mpLT.Latitude, mpRT.Latitude);
			boundingBox = new BoundingBox((float)south, (float)north, (float)west, (float)east,
				(float)radius, (float)radius);
			Vector3 v_mpLB = ToVector3(GeoPoint.ToCartesian(mpLB, (float)radius));
			Vector3 v_mpLT = ToVector3(GeoPoint.ToCartesian(mpLT, (float)radius));
			Vector3 v_mpRB = ToVector3(GeoPoint.ToCartesian(mpRB, (float)radius));
			Vector3 v_mpRT = ToVector3(GeoPoint.ToCartesian(mpRT, (float)radius));
			Vector3 face0 = Vector3.Cross(Vector3.Subtract(v_mpLT, v_mpLB),
				Vector3.Subtract( v_mpRB, v_mpLB));
			Vector3 face1 = Vector3.Cross(Vector3.Subtract(v_mpLB, v_mpRB),
				Vector3.Subtract(v_mpRT, v_mpRB));
			Vector3 face2 = Vector3.Cross(Vector3.Subtract(v_mpRB, v_mpRT),
				Vector3.Subtract( v_mpLT, v_mpRT));
			Vector3 face3 = Vector3.Cross(Vector3.Subtract(v_mpLB, v_mpLT),
				Vector3.Subtract(v_mpRT, v_mpLT));
			normal = Vector3.Scale(face0 + face1 + face2 + face3, 0.25f);
			normal.Normalize();
		}
		/// <summary>
		/// converts vectod3d into Vector3
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		private Vector3 ToVector3(Vector3d v)
		{
			return new Vector3((float)v.x, (float)v.y, (float)v.z);
		}
		/// <summary>
		/// returns the minimum of the four values
		/// </summary>
		/// <returns></returns>
		private double Min(double a, double b, double c, double d)
		{
			return System.Math.Min(System.Math.Min(a, b), System.Math.Min(c, d));
		}
		/// <summary>
		/// returns the maximum of the four values
		/// </summary>
		/// <returns></returns>
		private double Max(double a, double b, double c, double d)
		{
			return System.Math.Max(System.Math.Max(a, b), System.Math.Max(c, d));
		}

		/// <summary>
		/// computes children of this tile when sufficient subdivision level is reached
		/// </summary>
		private void ComputeChildren()
		{
			// split the data set into 4 quadrants and create child tiles
			double lx, ry, mdx, mdy;
			double dx = (pRT.x - pLB.x)/divX, dy = (pRT.y - pLB.y)/divY;
			int k = 0;
			lx = pLB.x;
			for(int i = 0; i < divX; i++)
			{
				ry = pLB.y;
				mdx = pLB.x + (i + 1) * dx;
				for(int j = 0; j < divY; j++)
				{
					mdy = pLB.y + (j + 1) * dy;
					children[k] = new GeoMappedTile(tileDataSource,
						new double2(lx, ry), new double2(mdx, mdy), level + 1);
					children[k].Transparent = transparent;
					children[k++].MaxLevel = MaxLevel;
					ry = mdy;
				}
				lx = mdx;
			}
		}

		/// <summary>
		/// true if this tile has a texture
		/// </summary>
		public bool HasTexture
		{
			get 
			{
				return tileData.texture != null;
			}
		}

		#region IInitializeable Members

		public bool Initialized
		{
			get { return initialized; }
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		lock(this)
		{
			initialized = false;
			drawArgs = null;
			tileData.Dispose();
		}
			if(children != null)
			{
				for(int i = 0; i < children.Length; i++)
				{
					if(children[i] != null)
					{
						children[i].Dispose();
						children[i] = null;
					}
				}
			}
		}

		#endregion
	}
}
