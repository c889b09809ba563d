/*
 * Wraps a local DMSP image file as an orbital data provider. It builds one geo-mapped image at
 * construction and hands it out until disposal nulls it.
 */
using VisualEsse.DataEngine.Types;
using EsseClientToolkit;

namespace VisualEsse.DataEngine
{
	public class LocalDMSPDataProvider : OrbitalDataProvider
	{
		LocalDMSPGeoMappedImage		dmsp;
		ImageType		imageType;
		
		public LocalDMSPDataProvider(string source, ImageType imageType)
		{
			this.imageType = imageType;
			this.dmsp = new LocalDMSPGeoMappedImage(this, new DMSPImage(source), imageType);
		}
		
		public override IGeoMappedImage<byte> GetGeoMappedImage()
		{
			return dmsp;
		}
		
		public override void Dispose()
		{
			if(dmsp != null)
			{
				dmsp.Dispose();
				dmsp = null;
			}
		}
	}
}
