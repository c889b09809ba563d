/*
 * Turns a value into a colour by blending the two neighbouring colours in the list.
 */
using System;
using System.Drawing;

namespace VisualEsse.DataEngine.Types
{
	/// <summary>
	/// Palette that interpolates linearly between equally spaced colours over [0, 1]; values
	/// outside are clamped.
	/// </summary>
	public class LinearPalette : IPalette
	{
		Color[] colors;

		public LinearPalette(params Color[] colors)
		{
			this.colors = colors;
		}

		public static readonly LinearPalette RedGreenBluePalette = new LinearPalette(Color.Blue, Color.Cyan, Color.Lime, Color.Yellow, Color.Red);
		public static readonly LinearPalette BlackAndWhitePalette = new LinearPalette(Color.Black, Color.White);
		public static readonly LinearPalette TransparentBlackAndWhitePalette = new LinearPalette(Color.FromArgb(0, Color.Black), Color.White);

		public Color GetColor(double t)
		{
			if (double.IsNaN(t) || t <= 0) return colors[0];
			if (t >= 1) return colors[colors.Length - 1];
			// With five colours, t = 0.3 gives x = 1.2, so i = 1 and f = 0.2: 20% of the way from
			// Cyan to Lime. Because t >= 1 returns earlier, i + 1 stays in range for t below 1.
			double x = t * (colors.Length - 1);
			int i = (int)x;
			double f = x - i;
			Color a = colors[i], b = colors[i + 1];
			return Color.FromArgb((int)(a.A + (b.A - a.A) * f), (int)(a.R + (b.R - a.R) * f),
				(int)(a.G + (b.G - a.G) * f), (int)(a.B + (b.B - a.B) * f));
		}
	}
}
