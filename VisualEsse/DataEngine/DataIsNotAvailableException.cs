/*
 * Exception thrown when no data exists for a requested region.
 */
using System;

namespace VisualEsse.DataEngine
{
	public class DataIsNotAvailableException : Exception
	{
		public DataIsNotAvailableException() : base("Data is not available for the requested region")
		{
		}
	}
}
