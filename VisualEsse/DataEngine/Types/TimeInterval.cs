/*
 * Holds a start and end time and rejects construction when end comes before start; equal times are
 * allowed.
 */
using System;

namespace VisualEsse.DataEngine.Types
{
	public struct TimeInterval
	{	
		public TimeInterval(DateTime start, DateTime end)
		{
			this.start = start;
			this.end = end;
			
			if (end < start)
				throw new ArgumentException("TimeInterval ctor: start time must be greater than or equal to end time");
		}
		
		public DateTime StartTime
		{
			get { return start; }
		}
		
		public DateTime EndTime
		{
			get { return end; }
		}
				
		DateTime start, end;
	}
}
