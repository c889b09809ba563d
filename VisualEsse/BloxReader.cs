/*
 * Reads GPS fixes from comma-separated text, one fix per line. The first line is a header; the
 * positions of the Latitude, Longitude, Time and Date columns are found there by exact name. Each
 * later call to Read parses one row into the Latitude, Longitude and Time properties. Callers loop
 * on Read until it returns false.
 */
using System;
using System.IO;
using System.Globalization;

namespace VisualEsse
{
    public class BloxReader
    {
        /// <summary>
        /// Source of lines; it is held but never closed here, so the caller keeps ownership.
        /// </summary>
        TextReader reader;
        double lat;
        double lon;
        DateTime time;
        /// <summary>
        /// Column positions found in the header row and reused for every data row.
        /// </summary>
        int latIdx;
        int lonIdx;
        int timeIdx;
        int dateIdx;
        /// <summary>
        /// True until the header has been consumed, so the first call takes the header branch.
        /// </summary>
        bool firstRead = true;
        
        public BloxReader(TextReader reader)
        {
            this.reader = reader;
        }
        public bool Read()
        {
            string line = reader.ReadLine();
            if (line == null) 
                return false;
            // Splitting on commas keeps empty fields, so column positions stay aligned even when a
            // cell is blank.
            string[] tokens = line.Split(new char[] {','}, StringSplitOptions.None);
            if (firstRead)
            {
                if ((latIdx = Array.IndexOf(tokens, "Latitude")) == -1)
                    throw new Exception("Unable to locate Latitude field");
                if ((lonIdx = Array.IndexOf(tokens, "Longitude")) == -1)
                    throw new Exception("Unable to locate Lngitude field");
                if ((timeIdx = Array.IndexOf(tokens, "Time")) == -1)
                    throw new Exception("Unable to locate Time field");
                if ((dateIdx = Array.IndexOf(tokens, "Date")) == -1)
                    throw new Exception("Unable to locate Date field");
                firstRead = false;
                // The header is not a fix, so the call recurses once to return the first data row.
                // For a header-only file this returns false.
                return Read();
            }
            lat = double.Parse(tokens[latIdx], CultureInfo.InvariantCulture);
            lon = double.Parse(tokens[lonIdx], CultureInfo.InvariantCulture);
            // Date and time are joined with a space, e.g. "01/02/2007" and "13:45:00" become
            // "01/02/2007 13:45:00". They are parsed in the invariant culture, as the coordinates
            // are, so malformed cells throw FormatException.
            time = DateTime.Parse(tokens[dateIdx] + " " + tokens[timeIdx], CultureInfo.InvariantCulture);
            return true;
        }
        public double Latitude
        {
            get
            {
                return lat;
            }
        }
        public double Longitude
        {
            get
            {
                return lon;
            }
        }
        public DateTime Time
        {
            get
            {
                return time;
            }
        }
    }
}
