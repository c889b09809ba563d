namespace VisualEsse.DataEngine
{
	using System;
	using VisualEsse.DataEngine.Types;
	using WorldWind;

	/// <summary>
	/// Summary description for DMSPGeoMappedImage.
	/// </summary>
	public sealed class DMSPGeoMappedImage : RenderableGeoImage, IDMSPImageContainer, IDisposable
	{
		/// type of the images in this layer
		private ImageType imageType;
		/// surface drawing radius
		private float radius;
/// images for this layer
private DMSPImage dmspImage;
		/// data provider for this layer
		/// data provider
private DMSPDataProvider provider;
		/// root tiles for rendering
private GeoMappedTile[] rootTiles;
		/// storage for the images of this layer
private DMSPDataCacheItem cacheItem;
		/// latitudes for orbit points
private float[] satLat;
		/// longitudes for orbit points
private float[] satLong;
		/// altitudes for orbit points
private float[] alt;
		/// satellite heading (direction)
		private float[] head;
		/// scanner offsets
		private float[] offs;

		/// constructor, corresponding to the selected layer in the data provider
		/// <param name="provider">data provider</param>
		/// <param name="dmspImage">images</param>
		/// <param name="imageType">type of imagery</param>
public DMSPGeoMappedImage(DMSPDataProvider provider, DMSPImage dmspImage, ImageType imageType)
		{
			this.provider = provider;
			this.dmspImage = dmspImage;
			this.imageType = imageType;
			ICache cache = provider.Cache;
			CacheKey key = provider.GetCacheKey();

			System.IO.Stream stream = cache.OpenOrCreateFile(key, System.IO.FileAccess.ReadWrite);

			cacheItem = new DMSPDataCacheItem(cache.Folder, stream, OrbitalPointsCount, ScanSize);
			
			InitializeRootTiles();
		}

		public DMSPImage DMSPImage
		{
			get { return dmspImage; }
		}
		private void LoadOrbitalData()
		{
			if(cacheItem.OrbitalDataPresented)
			{
				satLat = cacheItem.GetOrbitalData(DMSPDataCacheItem.OrbitalData.Latitudes, 0, dmspImage.OrbitalPointsCount - 1, 1);
				satLong = cacheItem.GetOrbitalData(DMSPDataCacheItem.OrbitalData.Longitudes, 0, dmspImage.OrbitalPointsCount - 1, 1);
				alt = cacheItem.GetOrbitalData(DMSPDataCacheItem.OrbitalData.Altitudes, 0, dmspImage.OrbitalPointsCount - 1, 1);
				head = cacheItem.GetOrbitalData(DMSPDataCacheItem.OrbitalData.Heading, 0, dmspImage.OrbitalPointsCount - 1, 1);
				offs = cacheItem.GetOrbitalData(DMSPDataCacheItem.OrbitalData.ScannerOffset, 0, dmspImage.OrbitalPointsCount - 1, 1);
			}
			else
			{
				dmspImage.GetSatelliteCoords(0, dmspImage.OrbitalPointsCount - 1, 1, out satLat, out satLong);
				alt = dmspImage.GetSatelliteAltitudes(0, dmspImage.OrbitalPointsCount - 1, 1);
				head = dmspImage.GetSatelliteHeading(0, dmspImage.OrbitalPointsCount - 1, 1);
				offs = dmspImage.GetScannerOffset(0, dmspImage.OrbitalPointsCount - 1, 1);
				cacheItem.SetOrbitalData(satLat, DMSPDataCacheItem.OrbitalData.Latitudes, 0, dmspImage.OrbitalPointsCount - 1, 1);
				cacheItem.SetOrbitalData(satLong, DMSPDataCacheItem.OrbitalData.Longitudes, 0, dmspImage.OrbitalPointsCount - 1, 1);
				cacheItem.SetOrbitalData(alt, DMSPDataCacheItem.OrbitalData.Altitudes, 0, dmspImage.OrbitalPointsCount - 1, 1);
				cacheItem.SetOrbitalData(head, DMSPDataCacheItem.OrbitalData.Heading, 0, dmspImage.OrbitalPointsCount - 1, 1);
				cacheItem.SetOrbitalData(offs, DMSPDataCacheItem.OrbitalData.ScannerOffset, 0, dmspImage.OrbitalPointsCount - 1, 1);
				cacheItem.OrbitalDataPresented = true;
			}
		}

		#region IDMSPImageSource Members

		public ImageType ImageryType
		{
			get { return imageType; }
		}
		public int OrbitalPointsCount
		{
			get { return dmspImage.OrbitalPointsCount;}
		}

		public int ScanSize
		{
			get { return dmspImage.ScanPointCount; }
		}
		#endregion
	

		/// <summary>
		/// initializes root tiles
		/// </summary>
		private void InitializeRootTiles()
		{
			rootTiles = new GeoMappedTile[7];
			double2 pLeftBottom = new double2(0, 0), pRightTop;
			double dy = 1.0 / 7;

			for(int i = 0; i < 7; i++)
			{
				pRightTop = new double2(1, (i + 1) * dy);

				rootTiles[i] = new GeoMappedTile(this, pLeftBottom, pRightTop, 0);

				rootTiles[i].MaxLevel = 5;

				rootTiles[i].Transparent = false;

				pLeftBottom.y = pRightTop.y;
			}
		}

		#region Renderable implementation

		/// <summary>
		/// renders the layer
		/// uses RootTiles (should be initialized first)
		/// </summary>
		/// <param name="drawArgs"></param>
		public override void Render(DrawArgs drawArgs)
		{
			foreach(GeoMappedTile root in rootTiles)
			{
				root.Render(drawArgs);
			}
		}
		public override void Initialize(DrawArgs drawArgs)
		{
			foreach(GeoMappedTile root in rootTiles)
			{
				root.Initialize(drawArgs);
			}
		}
		#endregion

		/// <summary>
		/// surface drawing radius
		/// </summary>
		public double SurfaceDrawingRadius
		{
			get { return radius; }
			set
			{
				radius = (float)value;
				foreach(GeoMappedTile root in rootTiles)
				{
					root.Radius = radius;
				}
			}
		}

		#region IGeoMappedImage interface properties

		/// <summary>
		/// returns the width of imagery
		/// </summary>
		public override int Width
		{
			get { return ScanSize; }
		}
		/// <summary>
		/// returns the height of imagery
		/// </summary>
		public override int Height
		{
			get { return OrbitalPointsCount; }
		}

		#endregion

		/// <summary>
		/// returns 8-bit normalized imagery of specified width and height
		/// </summary>
		/// <param name="min">left-bottom corner of the required portion of data</param>
		/// <param name="max">right-top corner of the required portion of data</param>
		/// <param name="width">desired width of resulting array</param>
		/// <param name="height">desired height of resulting array</param>
		public override byte[,] GetImagery(double2 min, double2 max, int width, int height)
		{
			int H = Height -1;
			int W = Width - 1;
			int startx = (int)(W *min.x); 
			int endx = (int)(W * max.x);
			int starty = (int)(H * min.y);
			int endy = (int)(H * max.y);
			int stepx = (int)System.Math.Max(1, System.Math.Floor((double)(endx - startx + 1)/(width - 1)));
			int stepy = (int)System.Math.Max(1, System.Math.Floor((double)(endy - starty + 1)/(height - 1)));
			byte[,] result;

			if(imageType == ImageType.Visible)
			{
				result = cacheItem.GetVisibleImagery(starty, endy, stepy,
					startx, endx, stepx);
			}
			else
			{
				result = cacheItem.GetThermalImagery(starty, endy, stepy,
					startx, endx, stepx);
			}

			if(result == null)
			{
				if(imageType == ImageType.Visible)
				{
					result = dmspImage.GetVisibleImageVar(starty, endy, stepy,
						startx, endx, stepx);
					cacheItem.SetVisibleImagery(result, starty, endy, stepy,
						startx, endx, stepx);
				}
				else
				{
					result = dmspImage.GetThermalImageVar(starty, endy, stepy,
						startx, endx, stepx);
					cacheItem.SetThermalImagery(result, starty, endy, stepy,
						startx, endx, stepx);
				}
			}

			return result;
		}

		public override GeoPoint[,] GetMapping(double2 min, double2 max, int width, int height)
		{
			if(satLat == null) LoadOrbitalData();
			// sampling
			GeoPoint[,] mapping = new GeoPoint[height, width];
			double dx = (max.x - min.x)/(width - 1);
			double dy = (max.y - min.y)/(height - 1);

			for(int r = 0; r < height; r++)
			{
				int t = (int)((r *dy + min.y)*(satLat.Length - 1));
				double[] lats, longs;
				EsseClientToolkit.GeolocateOLS.Geolocate(satLat[t], satLong[t],
					alt[t], head[t], offs[t], out lats, out longs, false, false);
				for(int c = 0; c < width; c++)
				{
					int u = (int)((c * dx + min.x)*(lats.Length - 1));
					mapping[r, c] = new GeoPoint((float)lats[u], (float)longs[u],
						VisualEsse.DataEngine.Types.GeoPoint.Range.AboveMslAlitiude_0_30000_KM);
				}
			}
			return mapping;
		}

		#region Disposable implementation

		public override void Dispose()
		{
			foreach(GeoMappedTile root in rootTiles)
			{
				root.Dispose();
			}
			cacheItem.Dispose();
		}
		#endregion

		public override bool Transparent
		{
			get { return rootTiles[0].Transparent; }
			set
			{
				foreach(GeoMappedTile root in rootTiles)
				{
					root.Transparent = value;
				}
			}
		}
	}
}
