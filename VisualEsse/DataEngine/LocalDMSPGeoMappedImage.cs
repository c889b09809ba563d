/*
 * Presents a DMSP pass as a renderable image whose window coordinates run from 0 to 1, with x
 * across the scan and y along the orbit. Seven root tiles split the y range into equal strips, and
 * Initialize, Render, Transparent and Dispose are forwarded to each of them. Pixels and orbital
 * data are loaded on the first GetImagery or GetMapping call and then kept in memory. Both methods
 * resample by truncating to the lower index rather than interpolating.
 */
using System;
using VisualEsse.DataEngine.Types;
using VisualEsse.DataEngine;
using EsseClientToolkit;

namespace VisualEsse.DataEngine
{
	public sealed class LocalDMSPGeoMappedImage : RenderableGeoImage, IDMSPImageContainer, IDisposable
	{
		DMSPImage		dmspImage;
		ImageType		imageType;
		LocalDMSPDataProvider	provider;
		GeoMappedTile[]	rootTiles;
		float			radius;
		
		float[]			satLat, satLong, alt, head, offs;
		byte[,]			entireImage;
		
		public LocalDMSPGeoMappedImage(LocalDMSPDataProvider provider, DMSPImage dmspImage, ImageType imageType)
		{
			this.provider = provider;
			this.dmspImage = dmspImage;
			this.imageType = imageType;
			this.InitializeRootTiles();
			
		}
		
		/// <summary>
		/// Reads orbital points from first to last with step 1, so the row index yy computed in
		/// GetMapping addresses these arrays directly.
		/// </summary>
		private void LoadOrbitalData()
		{
			dmspImage.GetSatelliteCoords(0, dmspImage.OrbitalPointsCount-1, 1, out satLat, out satLong);
			alt = dmspImage.GetSatelliteAltitudes(0, dmspImage.OrbitalPointsCount-1, 1);
			head = dmspImage.GetSatelliteHeading(0, dmspImage.OrbitalPointsCount-1, 1);
			offs = dmspImage.GetScannerOffset(0, dmspImage.OrbitalPointsCount-1, 1);
		}
		
		private void LoadImagery()
		{
			if(imageType == ImageType.Visible)
			{
			entireImage = dmspImage.GetVisibleImage(0, dmspImage.OrbitalPointsCount-1, 0, dmspImage.ScanPointCount-1,
			                                     dmspImage.OrbitalPointsCount, dmspImage.ScanPointCount);
			}
			else
			{
			entireImage = dmspImage.GetThermalImage(0, dmspImage.OrbitalPointsCount-1, 0, dmspImage.ScanPointCount-1,
			                                     dmspImage.OrbitalPointsCount, dmspImage.ScanPointCount);
			}
		}
		
		public ImageType ImageryType {
			get {
				return imageType;
			}
		}
		
		public int OrbitalPointsCount
		{
			get
			{
				return dmspImage.OrbitalPointsCount;
			}
		}
		
		public int ScanSize
		{
			get
			{
				return dmspImage.ScanPointCount;
			}
		}
		
		void InitializeRootTiles()
		{
			rootTiles = new GeoMappedTile[7];
			
			double2 min = new double2(0, 0);
			double2 max;
			
			// For example, tile 2 spans y from 2/7 to 3/7; min.y carries over from the previous
			// max, so the strips meet without gaps, and each spans the full x range from 0 to 1.
			double delta = 1.0/7;
			
			for(int i=0; i<7; i++)
			{
				max = new double2(1.0, (i+1)*delta);
				rootTiles[i] = new GeoMappedTile(this, min, max, 0);
				rootTiles[i].MaxLevel = 3;
				min.y = max.y;
			}
		}
		
		public override bool Transparent {
			get{
				// Reads only the first tile, which is enough because the setter gives every tile
				// the same value.
				return rootTiles[0].Transparent;
			}
			set{
				foreach(GeoMappedTile tile in rootTiles)
				{
					tile.Transparent = value;
				}
			}
		}
		
		public override void Render(WorldWind.DrawArgs drawArgs)
		{
			foreach(GeoMappedTile tile in rootTiles)
				tile.Render(drawArgs);
		}
		
		public override void Initialize(WorldWind.DrawArgs drawArgs)
		{
			foreach(GeoMappedTile tile in rootTiles)
				tile.Initialize(drawArgs);
		}
		
		public override int Width {
			get {
				return ScanSize;
			}
		}
		
		public override int Height {
			get {
				return OrbitalPointsCount;
			}
		}
		
		public override byte[,] GetImagery(double2 min, double2 max, int width, int height)
		{
			if(entireImage == null)
				LoadImagery();
			
			byte[,] imagery = new byte[height, width];
			
			double deltaX = (max.x-min.x)/(width-1);
			double deltaY = (max.y-min.y)/(height-1);
			
			int y1 = entireImage.GetLength(0)-1;
			int x1 = entireImage.GetLength(1)-1;
			
			for(int i=0; i<height; i++)
			{
				// For example, with min.y=0.5, max.y=1, height=3 and 1000 source rows (y1=999),
				// deltaY is 0.25, and i=0,1,2 give y=499, 749, 999.
				int y = (int)((i*deltaY+min.y)*y1);
				for(int j=0; j<width; j++)
				{
					int x = (int)((j*deltaX+min.x)*x1);
					imagery[i, j] = entireImage[y, x];
				}
			}
			
			return imagery;
		}
		
		public override GeoPoint[,] GetMapping(double2 min, double2 max, int width, int height)
		{
			if(satLat == null)
				LoadOrbitalData();
			
			GeoPoint[,] mapping = new GeoPoint[height, width];
			
			double deltaX = (max.x-min.x)/(width-1);
			double deltaY = (max.y-min.y)/(height-1);
			
			for(int i=0; i<height; i++)
			{
				// Each output row geolocates one orbital point once, then the columns below sample
				// the returned scan line.
				int yy = (int)((i*deltaY+min.y)*(satLat.Length-1));
				
				double[] lat;
				double[] lon;
				GeolocateOLS.Geolocate(satLat[yy], satLong[yy], alt[yy], head[yy], offs[yy], out lat, out lon, false, false);
				

				for(int j=0; j<width; j++)
				{
					// Scales by the geolocated line's own length rather than ScanSize, so the
					// column index stays within lat and lon.
					int xx = (int)((j*deltaX+min.x)*(lat.Length-1));
					mapping[i, j] = new GeoPoint((float)lat[xx], (float)lon[xx], GeoPoint.Range.OblastImage);
				}
			}
			return mapping;
		}
		
		public override void Dispose()
		{
			// Only the tiles are disposed here; the loaded pixel and orbital arrays remain
			// referenced by this object.
			foreach(GeoMappedTile tile in rootTiles)
			{
				tile.Dispose();
			}
		}
		
		public double SurfaceDrawingRadius
		{
			get
			{
				return radius;
			}
			set
			{
				// Stored as float and pushed to every tile, so all strips draw at the same radius.
				radius = (float)value;
				foreach(GeoMappedTile tile in rootTiles)
					tile.Radius = radius;
			}
		}

		public DMSPImage DMSPImage {
			get {
				return dmspImage;
			}
		}
	}
}
