/*
 * Describes one catalogue parameter: its display strings, units, palette, vertical coordinate and
 * scalar or vector kind. The shorter constructors chain to the full one, filling in
 * VerticalCoordDescription.Empty and then Scalar as defaults. Components are never set by a
 * constructor, only through the property afterwards. Level and LocalKey are read from the wrapped
 * EsseParameter rather than stored here.
 */
namespace VisualEsse.DataEngine
{
	/// <summary>
	/// Catalogue entry of a parameter at one level of one vertical coordinate.
	/// </summary>
	public class EsseParameterDescription
	{
		public enum EsseParameterType { Scalar, Vector }

		EsseParameter parameter;
		string name, description, units;
		PaletteDescription palette;
		VerticalCoordDescription verticalCoord;
		EsseParameterType type;
		/// <summary>
		/// Stays null until the Components setter assigns it, and Dimension reads null as one.
		/// </summary>
		EsseParameterDescription[] components;

		public EsseParameterDescription(EsseParameter parameter, string name, string description, string units, PaletteDescription palette)
			: this(parameter, name, description, units, palette, VerticalCoordDescription.Empty)
		{
		}

		public EsseParameterDescription(EsseParameter parameter, string name, string description, string units,
			PaletteDescription palette, VerticalCoordDescription verticalCoord)
			: this(parameter, name, description, units, palette, verticalCoord, EsseParameterType.Scalar)
		{
		}

		public EsseParameterDescription(EsseParameter parameter, string name, string description, string units,
			PaletteDescription palette, VerticalCoordDescription verticalCoord, EsseParameterType type)
		{
			this.parameter = parameter;
			this.name = name;
			this.description = description;
			this.units = units;
			this.palette = palette;
			this.verticalCoord = verticalCoord;
			this.type = type;
		}

		public EsseParameter EsseParameter { get { return parameter; } }
		public string Name { get { return name; } }
		public string Description { get { return description; } }
		public string Units { get { return units; } }
		public string LocalKey { get { return parameter.Name; } }
		public int Level { get { return parameter.Level; } }
		public VerticalCoordDescription VerticalCoord { get { return verticalCoord; } }
		public PaletteDescription PaletteDescription { get { return palette; } }

		/// <summary>
		/// Scalar components of a vector parameter, in order.
		/// </summary>
		public EsseParameterDescription[] Components
		{
			get { return components; }
			set { components = value; }
		}

		public int Dimension
		{
			// A null array gives 1 and an assigned array of two gives 2, which is the case the
			// response provider's CreateDataSource builds a vector source for.
			get { return components == null ? 1 : components.Length; }
		}

		/// <summary>
		/// Display text, unique per name, vertical coordinate and level.
		/// </summary>
		public override string ToString()
		{
			// For example, description Temperature, name T, coordinate isobaric and level 850 give
			// "Temperature [T] isobaric 850".
			return string.Format("{0} [{1}] {2} {3}", description, name, verticalCoord.Name, Level);
		}
	}
}
