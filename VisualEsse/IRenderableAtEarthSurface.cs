using WorldWind.Renderable;

namespace VisualEsse
{
	/// <summary>
	/// Abstract rendering at the earth surface.
	/// </summary>
	public interface IRenderableAtEarthSurface
	{
		double SurfaceDrawingRadius
		{
			get; set;
		}
		RenderPriority Priority
		{
			get; set;
		}
	}
}
