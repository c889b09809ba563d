using System.Drawing;

namespace ManagedGL
{
	/// <summary>
	/// Maps a source pixel colour to the RGBA colour that is handed to OpenGL.
	/// </summary>
	public interface IRGB2RGBATransform
	{
		Color Transform(Color src);
	}
}
