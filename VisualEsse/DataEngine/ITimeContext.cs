/*
 * Declares a time range and step that time-based views share.
 */
using System;

namespace VisualEsse.DataEngine
{
	public interface ITimeContext
	{
		DateTime TimeMin { get; }
		DateTime TimeMax { get; }
		TimeSpan TimeStep { get; }
	}
}
