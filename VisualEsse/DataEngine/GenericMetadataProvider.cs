/*
 * Serves parameter metadata from an in-memory list of descriptions, together with the temporal and
 * spatial grids given to the constructor. AddParameter copies a description from the ESSE provider
 * loaded from the home directory when that provider knows the parameter, and otherwise builds a
 * default one. Lookups scan the list in order and throw ArgumentException when nothing matches. As
 * a two-level selector, level 0 lists every description and deeper levels return only the value
 * chosen above, so a picked description is its own single child.
 */
using System.Collections.Generic;
namespace VisualEsse.DataEngine
{
	using VisualEsse.DataEngine.Types;

	public class GenericMetadataProvider : MetadataProvider, IComplexSelector
	{
		List<EsseParameterDescription> parameters;
		EsseMetadataProvider esseProvider;

		TemporalGrid time;
		GeoUniformGrid2d spatial;

		public GenericMetadataProvider(string homeDirectory, TemporalGrid time, GeoUniformGrid2d spatial)
		{
			this.time = time;
			this.spatial = spatial;

			parameters = new List<EsseParameterDescription>();
			esseProvider = EsseMetadataProvider.CreateEsseMetadataProvider(homeDirectory);
		}

		public void AddParameter(EsseParameter parameter)
		{
			// When the ESSE provider lacks the parameter, the description is built from the
			// parameter's Name, empty strings and the default palette.
			EsseParameterDescription description = (esseProvider.Exists(parameter)
				? esseProvider.GetDescription(parameter)
				: new EsseParameterDescription(parameter, "", parameter.Name, "", PaletteDescription.Default));

			parameters.Add(description);
		}

		public void AddParameter(EsseParameterDescription parameter)
		{
			parameters.Add(parameter);
		}

		public override EsseParameterDescription GetDescription(string localKey, int level)
		{
			// Returns the first match by level and local key, so a duplicate added later is never
			// found by this lookup.
			int index = parameters.FindIndex(
				delegate(EsseParameterDescription epd)
				{
					return (epd.Level == level && epd.LocalKey == localKey);
				});

			if (index < 0)
				throw new System.ArgumentException("Metadata doesn't containts requested parameter " +
					localKey + " for " + level + " coordinates!");

			return parameters[index];
		}

		public override EsseParameterDescription GetDescription(string name, string verticalCoordName, int level)
		{
			// Matching needs name, vertical coordinate name and level all equal; the first match
			// in insertion order wins.
			int index = parameters.FindIndex(
				delegate(EsseParameterDescription item)
				{
					return (item.Name == name &&
						item.VerticalCoord.Name ==  verticalCoordName &&
						item.Level == level);
				});

			if (index < 0)
				throw new System.ArgumentException(
					"Metadata doesn't containts requested parameter " +
						name + " for " + verticalCoordName + " coordinates!");

			return parameters[index];
		}

		public override bool Exists(EsseParameter parameter)
		{
			// Compares the wrapped EsseParameter with Equals rather than by name or level.
			return parameters.FindIndex(
				delegate(EsseParameterDescription epd)
				{
					return epd.EsseParameter.Equals(parameter);
				}) >= 0;
		}

		public override TemporalGrid TemporalGrid
		{
			get { return time; }
		}

		public override GeoUniformGrid2d SpatialGrid
		{
			get { return spatial; }
		}

		public int Levels { get { return 1; } }

		public System.Collections.IEnumerable ValuesAtLevel(int level, params object[] values)
		{
			// At level 0 every stored description is yielded; at any other level only values[0],
			// the value picked at the level above, is yielded.
			if (level == 0)
				foreach (EsseParameterDescription epd in parameters)
					yield return epd;
			else
				yield return values[0];
		}

		public object[] Find(object value)
		{
			EsseParameterDescription epd = value as EsseParameterDescription;
			// The description appears twice, once for each selector level; a value that is not an
			// EsseParameterDescription gives two nulls.
			return new object[] { epd, epd };
		}

		public int GetNumberOfValuesAtLevel(int level, params object[] values)
		{
			// These counts match what ValuesAtLevel yields: all descriptions at level 0, one value
			// elsewhere.
			if (level == 0)
				return parameters.Count;
			else
				return 1;
		}
	}
}
