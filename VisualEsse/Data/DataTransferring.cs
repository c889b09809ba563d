using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.Data
{
    /// <summary>
    /// Moves tables between the GPS path plug-in and the clipboard or a drag and drop.
    /// </summary>
    public static class DataTransferring
    {
        /// <summary>
        /// A text table for spreadsheets: a header row of column names, then one row per line of
        /// <paramref name="rows"/>; cells are tab-separated, numbers in the invariant culture.
        /// </summary>
        public static IDataObject PrepareData(string[] columnNames, double[,] rows)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Join("\t", columnNames)).Append("\r\n");
            for (int i = 0; i < rows.GetLength(0); i++)
            {
                for (int j = 0; j < rows.GetLength(1); j++)
                    sb.Append(j == 0 ? "" : "\t").Append(rows[i, j].ToString(CultureInfo.InvariantCulture));
                sb.Append("\r\n");
            }
            DataObject data = new DataObject();
            data.SetData(DataFormats.UnicodeText, sb.ToString());
            data.SetData(DataFormats.Text, sb.ToString());
            return data;
        }

        /// <summary>
        /// Reads a track table in the format <see cref="BloxReader"/> reads: a header row with
        /// Latitude, Longitude, Time and Date columns, then one point per row. Cells may be
        /// separated by commas or, as a spreadsheet copies them, by tabs.
        /// </summary>
        public static GPSData ParseGeoData(IDataObject data, GeoPoint.Range range)
        {
            string text = null;
            foreach (string format in new string[] { DataFormats.UnicodeText, DataFormats.Text, DataFormats.CommaSeparatedValue })
                if (text == null && data != null && data.GetDataPresent(format))
                    text = data.GetData(format) as string;
            if (text == null)
                throw new ArgumentException("The data holds no text table.");
            BloxReader reader = new BloxReader(new StringReader(text.Replace('\t', ',')));
            List<GeoPoint> points = new List<GeoPoint>();
            List<DateTime> times = new List<DateTime>();
            while (reader.Read())
            {
                points.Add(new GeoPoint((float)reader.Latitude, (float)reader.Longitude, range));
                times.Add(reader.Time);
            }
            return new GPSData(points.ToArray(), times.ToArray());
        }
    }
}
