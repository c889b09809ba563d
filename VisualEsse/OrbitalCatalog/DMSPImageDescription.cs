/*
 * Describes a DMSP image by its URI, deriving name, satellite and start time from the file name
 * each time they are read; TimeInterval and Description throw when read.
 */
using System;
using System.IO;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.OrbitalCatalog
{
	public class DMSPImageDescription : IGeoMappedImageDescription
	{
		string	uri;
		
		public DMSPImageDescription(string uri)
		{
			this.uri = uri;
		}
		
		public string URI {
			get {
				return uri;
			}
		}

		public string Name {
			get {
				return Path.GetFileName(uri);
			}
		}

		public DateTime StartDate {
			get {
				DateTime date;
				string	sat;
				ParseDMSPName(out sat, out date);
				return date;
			}
		}

		public string Satellite {
			get {
				DateTime date;
				string	sat;
				ParseDMSPName(out sat, out date);
				return sat;
			}
		}
		
		/// <summary>
		/// Expects the file name to hold three satellite characters, then year at offsets 3–6,
		/// month 7–8, day 9–10, hour 11–12 and minute 13–14; seconds are always zero.
		/// </summary>
		void ParseDMSPName(out string satellite, out DateTime date)
		{
			try {
				string name = Path.GetFileName(uri);
				satellite = name.Substring(0, 3);
				int year = int.Parse(name.Substring(3, 4));
				int month = int.Parse(name.Substring(7, 2));
				int day = int.Parse(name.Substring(9, 2));
				int hour = int.Parse(name.Substring(11, 2));
				int minute = int.Parse(name.Substring(13, 2));
				date = new DateTime(year, month, day, hour, minute, 0);
			}
			catch {
				satellite = "";
				date = new DateTime();
			}
		}

		public TimeInterval TimeInterval {
			get {
				throw new Exception ("The method or operation is not implemented.");
			}
		}

		public string Description {
			get {
				throw new Exception ("The method or operation is not implemented.");
			}
		}
	}
}
