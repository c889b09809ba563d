/*
 * Base for disposable sources that supply one geo-mapped byte image.
 */
using System;

namespace VisualEsse.DataEngine
{
	public abstract class OrbitalDataProvider : IDisposable
	{
		public abstract IGeoMappedImage<byte> GetGeoMappedImage();
		public abstract void Dispose();
	}
}
