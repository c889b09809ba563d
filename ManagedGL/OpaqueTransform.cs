/*
 * Makes each color fully opaque while exchanging its red and blue channels.
 */
using System.Drawing;

namespace ManagedGL
{
	public class OpaqueTransform : IRGB2RGBATransform
	{
		public Color Transform(Color src)
		{
			// Source alpha is ignored, so RGB (10,20,30) becomes opaque (30,20,10).
			return Color.FromArgb(255,src.B,src.G,src.R);
		}
	}
}
