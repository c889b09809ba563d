/*
 * Holds one process-wide home directory, which is the working directory's full path until Init
 * replaces it.
 */
using System.IO;

namespace VisualEsse.DataEngine
{
	public static class DataEngineBase
	{
		public static void Init(string homeDirectory)
		{
			pluginPath = homeDirectory;
		}

		public static string HomeDirectory { get { return pluginPath; } }

		private static string pluginPath = Path.GetFullPath(".");
	}
}
