using System;
using WorldWind.ColorMapping;

namespace VisualEsse.UI
{
	public delegate void PaletteDescriptionChangeHandler( object sender, PaletteDescriptionChangeEventArgs e );

	public class PaletteDescriptionChangeEventArgs:EventArgs
	{
		public PaletteDescriptionChangeEventArgs()
		{
		}
	}
}
