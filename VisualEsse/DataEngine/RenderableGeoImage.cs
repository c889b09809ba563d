/*
 * Joins the byte geo-mapped image contract with drawing. A subclass supplies size, pixels and
 * per-pixel geolocation for a min–max window at a requested output size, plus initialize, render
 * and transparency handling for a draw pass.
 */
using System;
namespace VisualEsse.DataEngine
{
	public abstract class RenderableGeoImage : IGeoMappedImage<byte>, IDisposable
	{
		public abstract void Render(WorldWind.DrawArgs da);
		public abstract bool Transparent {get; set;}
		public abstract void Initialize(WorldWind.DrawArgs drawArgs);
		public abstract int Width {get;}
		public abstract int Height{get;}
		public abstract byte[,] GetImagery(VisualEsse.DataEngine.Types.double2 min, VisualEsse.DataEngine.Types.double2 max, int width, int height);
		public abstract VisualEsse.DataEngine.Types.GeoPoint[,] GetMapping(VisualEsse.DataEngine.Types.double2 min, VisualEsse.DataEngine.Types.double2 max, int width, int height);
		public abstract void Dispose();
	}
}
