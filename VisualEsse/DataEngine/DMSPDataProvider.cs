using System;

namespace VisualEsse.DataEngine
{
	/// <summary>
	/// Summary description for DMSPDataProvider.
	/// </summary>
	public class DMSPDataProvider : OrbitalDataProvider, IDisposable
	{
		/// cache
		private ICache cache;
		
		/// DMSP data representation
		private DMSPGeoMappedImage dmsp;

		private string source = null;
		private string homeDirectory;
		private ImageType imageType;
		/// <summary>
		/// creates a <see cref="VisualEsse.DataEngine.DMSPDataProvider"/> object
		/// </summary>
		/// <param name="source">pathname of the .nc file with the data or a URI to the remote data</param>
		public DMSPDataProvider(string source, string homeDirectory, ImageType imageType)
		{
			this.homeDirectory = homeDirectory;
			this.source = source;
			this.cache = XmlBasedCache.GetSingleInstance(System.IO.Path.Combine(homeDirectory, "DMSP Cache"), 524288000);
			this.dmsp = new DMSPGeoMappedImage(this, new DMSPImage(source), imageType);
			this.imageType = imageType;
		}

		public DMSPDataProvider(OrbitalCatalog.DMSPImageDescription descriptor, string homeDirectory, ImageType imageType)
			: this(descriptor.URI, homeDirectory, imageType) { }

		#region DMSPDataProvider Members

		public string HomeDirectory
		{
			get { return homeDirectory; }
		}

		#endregion

		#region IDMSPDataProvider Members

		public ICache Cache
		{
			get { return cache; }
		}

		public CacheKey GetCacheKey()
		{
			return new CacheKey(new object[] { source });
		}

		#endregion

		#region IDMSPDataProvider<byte> Members

		public override IGeoMappedImage<byte> GetGeoMappedImage()
		{
			return dmsp;
		}

		#endregion

		#region Disposable implementation

		public override void Dispose()
		{
			if(dmsp != null)
			{
				dmsp.Dispose();
				dmsp = null;
			}
			cache.Dispose();
		}

		#endregion
	}
}
