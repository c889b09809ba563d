using System;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.DataEngine
{
	public static class EsseDataSource
	{
		/// <summary>
		/// Fetches one field per time step of the day starting at dayStart from the data service's
		/// resource, with the same request and parse as CDMDataSource.
		/// </summary>
		public static IScalarArray2d[] GetDataArrayForTheDay(string url, string resource, string source,
			EsseParameterDescription parameter, float lat0, float lat1, int height,
			float lon0, float lon1, int width, DateTime dayStart, int stepInMin)
		{
			return CDMDataSource.GetArrays(url, resource, source, parameter, lat0, lat1, lon0, lon1, dayStart, stepInMin);
		}
	}
}
