using System;
using System.Diagnostics;

namespace VisualEsse.Plugins
{
    /// <summary>
    /// Helpers shared by the grid layers.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Writes a message to the plug-in's log (visualEsse.log, see PluginExtensions).
        /// </summary>
        public static void WriteMessage(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
