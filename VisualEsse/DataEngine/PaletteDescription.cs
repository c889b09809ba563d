using VisualEsse.DataEngine.Types;

namespace VisualEsse.DataEngine
{
	/// <summary>
	/// How a parameter is coloured: palette type, value range, where the range comes from, and opacity.
	/// </summary>
	public struct PaletteDescription
	{
		public enum PaletteType { RedGreenBlue, BlackAndWhiteHoles, BlackAndWhiteHolesTBorder, Color = RedGreenBlue }

		public enum MinMaxType { Automatic, ByMoment, Metadata, Global }

		public Range range;
		public MinMaxType minmaxType;
		public PaletteType type;
		public int Opacity;

		public PaletteDescription(Range range, PaletteType type)
			: this(range, type, MinMaxType.Automatic)
		{
		}

		public PaletteDescription(Range range, PaletteType type, MinMaxType minmaxType)
		{
			this.range = range;
			this.type = type;
			this.minmaxType = minmaxType;
			Opacity = 255;
		}

		/// <summary>
		/// Red-green-blue over an empty range, taken from each moment's data.
		/// </summary>
		public static PaletteDescription Default
		{
			get { return new PaletteDescription(Range.Empty, PaletteType.RedGreenBlue, MinMaxType.ByMoment); }
		}
	}
}
