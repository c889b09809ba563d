using System;

namespace VisualEsse.DataEngine
{
	/// <summary>
	/// Disk cache of parameter fields, one file per parameter, level and moment.
	/// </summary>
	public class EsseParametersCache : XmlBasedCache
	{
		public EsseParametersCache(string folder, int maxSize) : base(folder, maxSize)
		{
		}

		/// <summary>
		/// The key holds primitives only, because keys are serialised into cache.xml.
		/// </summary>
		public static CacheKey CreateKey(EsseParameterDescription parameter, DateTime time)
		{
			return new CacheKey(parameter.Name, parameter.VerticalCoord.Name ?? "", parameter.Level, time);
		}
	}
}
