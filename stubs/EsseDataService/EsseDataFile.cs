/*
 * Part of the stand-in for the ESSE data service (see Program.cs): reads the netCDF data file
 * through dotnetcdf. The file holds CF-style coordinate variables (time "<unit> since <date>",
 * lat in degrees_north, lon in degrees_east, optional vertical coordinates) and data variables
 * shaped (time, [vertical,] lat, lon). The Regime metadata document is built from those
 * variables and their attributes, and grid requests are cut from the data variables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using dotnetcdf;

namespace EsseDataService
{
    /// <summary>
    /// A netCDF data file seen as one ESSE data source, named after the file.
    /// </summary>
    public class EsseDataFile
    {
        private const int NC_GLOBAL = -1;
        private const string SurfaceCoord = "surface";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private string path;
        private string name;
        private string title;
        private DateTime[] times;
        private double[] lats;
        private double[] lons;
        private int timeDim, latDim, lonDim;
        /// <summary>Vertical coordinate variables by dimension id.</summary>
        private Dictionary<int, string> verticalNames = new Dictionary<int, string>();
        private Dictionary<int, double[]> verticalLevels = new Dictionary<int, double[]>();
        /// <summary>Data variable name to its vertical dimension id, or -1 on the surface.</summary>
        private Dictionary<string, int> variables = new Dictionary<string, int>();
        private List<string> variableOrder = new List<string>();

        public EsseDataFile(string path)
        {
            this.path = path;
            name = Path.GetFileNameWithoutExtension(path);
            int ncid = Open();
            try
            {
                title = GetText(ncid, NC_GLOBAL, "title") ?? name;
                int nvars = 0;
                Check(NetCDF.nc_inq_nvars(ncid, ref nvars));
                List<int> dataVars = new List<int>();
                for (int v = 0; v < nvars; v++)
                {
                    int[] dims = GetDims(ncid, v);
                    string varName = VarName(ncid, v);
                    if (dims.Length == 1 && DimName(ncid, dims[0]) == varName)
                    {
                        string units = GetText(ncid, v, "units") ?? "";
                        double[] values = new double[DimLength(ncid, dims[0])];
                        Check(NetCDF.nc_get_var_double(ncid, v, values));
                        if (units == "degrees_north") { lats = values; latDim = dims[0]; }
                        else if (units == "degrees_east") { lons = values; lonDim = dims[0]; }
                        else if (units.Contains(" since ")) { times = ToTimes(units, values); timeDim = dims[0]; }
                        else { verticalNames[dims[0]] = varName; verticalLevels[dims[0]] = values; }
                    }
                    else if (dims.Length >= 3)
                        dataVars.Add(v);
                }
                if (times == null || lats == null || lons == null)
                    throw new InvalidDataException("time, lat (degrees_north) and lon (degrees_east) coordinates are required");
                foreach (int v in dataVars)
                {
                    int[] dims = GetDims(ncid, v);
                    int n = dims.Length;
                    if (dims[0] != timeDim || dims[n - 2] != latDim || dims[n - 1] != lonDim
                        || n > 4 || (n == 4 && !verticalNames.ContainsKey(dims[1])))
                        continue;
                    string varName = VarName(ncid, v);
                    variables[varName] = n == 4 ? dims[1] : -1;
                    variableOrder.Add(varName);
                }
            }
            finally
            {
                NetCDF.nc_close(ncid);
            }
        }

        /// <summary>The data source name: the file name without extension.</summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Builds the Regime document: one VerticalCoord per vertical coordinate in use (levels,
        /// then the parameters on it), the time series and the spatial grid.
        /// </summary>
        public string GetRegime()
        {
            return WriteXml((ncid, w) =>
            {
                w.WriteStartElement("Regime");
                w.WriteAttributeString("name", name);
                w.WriteAttributeString("display", title);
                w.WriteAttributeString("href", "");
                w.WriteAttributeString("version", GetText(ncid, NC_GLOBAL, "version") ?? "");

                List<int> coords = new List<int>();
                foreach (string v in variableOrder)
                    if (!coords.Contains(variables[v]))
                        coords.Add(variables[v]);
                foreach (int coord in coords)
                {
                    w.WriteStartElement("VerticalCoord");
                    if (coord < 0)
                    {
                        w.WriteAttributeString("name", SurfaceCoord);
                        w.WriteAttributeString("display", "Surface");
                        w.WriteAttributeString("localKey", SurfaceCoord);
                        w.WriteAttributeString("metadata", "");
                    }
                    else
                    {
                        int varid = VarId(ncid, verticalNames[coord]);
                        w.WriteAttributeString("name", verticalNames[coord]);
                        w.WriteAttributeString("display", GetText(ncid, varid, "long_name") ?? verticalNames[coord]);
                        w.WriteAttributeString("localKey", verticalNames[coord]);
                        w.WriteAttributeString("metadata", GetText(ncid, varid, "units") ?? "");
                        foreach (double level in verticalLevels[coord])
                        {
                            w.WriteStartElement("Level");
                            w.WriteAttributeString("level1", ((int)level).ToString(Inv));
                            w.WriteEndElement();
                        }
                    }
                    foreach (string v in variableOrder)
                    {
                        if (variables[v] != coord)
                            continue;
                        int varid = VarId(ncid, v);
                        w.WriteStartElement("Parameter");
                        w.WriteAttributeString("name", v);
                        w.WriteAttributeString("display", GetText(ncid, varid, "long_name") ?? v);
                        w.WriteAttributeString("localKey", v);
                        w.WriteAttributeString("units", GetText(ncid, varid, "units") ?? "");
                        double[] range = GetDoubles(ncid, varid, "valid_range");
                        if (range != null && range.Length == 2)
                        {
                            w.WriteStartElement("Visualization");
                            w.WriteStartElement("Range");
                            w.WriteAttributeString("min", range[0].ToString("R", Inv));
                            w.WriteAttributeString("max", range[1].ToString("R", Inv));
                            w.WriteEndElement();
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }

                w.WriteStartElement("TimeSeries");
                TimeSpan step = times.Length > 1 ? times[1] - times[0] : TimeSpan.FromDays(1);
                w.WriteAttributeString("timeStep", ((int)step.TotalSeconds).ToString(Inv));
                w.WriteAttributeString("dateFrom", FormatTime(times[0]));
                w.WriteAttributeString("dateTo", FormatTime(times[times.Length - 1]));
                w.WriteEndElement();

                double latStep = Math.Abs(lats[1] - lats[0]);
                double lonStep = Math.Abs(lons[1] - lons[0]);
                double lonMin = Math.Min(lons[0], lons[lons.Length - 1]);
                double lonMax = Math.Max(lons[0], lons[lons.Length - 1]);
                // A longitude axis going round the globe also covers its first meridian again.
                if (Math.Abs(lons.Length * lonStep - 360) < 1e-6)
                    lonMax = lonMin + 360;
                w.WriteStartElement("SpatialCoord");
                w.WriteStartElement("Grid");
                WritePoint(w, "step", latStep, lonStep);
                WritePoint(w, "seed", lats[0], lons[0]);
                WritePoint(w, "lowerright", Math.Min(lats[0], lats[lats.Length - 1]), lonMax);
                WritePoint(w, "upperleft", Math.Max(lats[0], lats[lats.Length - 1]), lonMin);
                w.WriteEndElement();
                w.WriteEndElement();

                w.WriteEndElement();
            });
        }

        /// <summary>
        /// Cuts one parameter at one level: the times from <paramref name="from"/> to
        /// <paramref name="to"/> every <paramref name="stepMinutes"/>, latitudes ascending from
        /// lat0 to lat1, longitudes eastward from lon0 to lon1 (across the dateline if lon1 is
        /// less than lon0). Returns the netcdf XML document: dimensions time, lon, lat; variables
        /// lat, lon, time and the parameter, whose values run with time fastest, then lat, then lon.
        /// </summary>
        public string GetGrid(string parameter, string verticalCoord, int level, DateTime from, DateTime to,
            int stepMinutes, double lat0, double lat1, double lon0, double lon1)
        {
            int coord;
            if (!variables.TryGetValue(parameter, out coord))
                throw new ArgumentException("Unknown parameter " + parameter);
            if ((coord < 0 ? SurfaceCoord : verticalNames[coord]) != verticalCoord)
                throw new ArgumentException("Parameter " + parameter + " is not given on " + verticalCoord);
            int levelIndex = coord < 0 ? -1 : Array.FindIndex(verticalLevels[coord], l => (int)l == level);
            if (coord >= 0 && levelIndex < 0)
                throw new ArgumentException("Unknown level " + level);

            List<int> ti = new List<int>();
            for (int i = 0; i < times.Length; i++)
            {
                double minutes = (times[i] - from).TotalMinutes;
                if (times[i] >= from && times[i] <= to && (stepMinutes <= 0 || Math.Abs(minutes % stepMinutes) < 1e-6))
                    ti.Add(i);
            }
            List<int> yi = new List<int>();
            for (int i = 0; i < lats.Length; i++)
                if (lats[i] >= lat0 - 1e-4 && lats[i] <= lat1 + 1e-4)
                    yi.Add(i);
            yi.Sort((a, b) => lats[a].CompareTo(lats[b]));
            double lonStep = Math.Abs(lons[1] - lons[0]);
            double width = East(lon1 - lon0);
            List<int> xi = new List<int>();
            List<double> xv = new List<double>();
            for (double d = 0; d <= width + 1e-4; d += lonStep)
            {
                int i = Array.FindIndex(lons, l => East(l - lon0 - d + 1e-3) < 2e-3);
                if (i >= 0)
                {
                    xi.Add(i);
                    xv.Add(lon0 + d);
                }
            }
            if (ti.Count == 0 || yi.Count == 0 || xi.Count == 0)
                throw new ArgumentException("No data in the requested ranges");

            return WriteXml((ncid, w) =>
            {
                int varid = VarId(ncid, parameter);
                int n = coord < 0 ? 3 : 4;
                int[] start = new int[n], count = new int[n];
                start[0] = ti[0];
                count[0] = ti[ti.Count - 1] - ti[0] + 1;
                if (n == 4)
                {
                    start[1] = levelIndex;
                    count[1] = 1;
                }
                count[n - 2] = lats.Length;
                count[n - 1] = lons.Length;
                double[] data = new double[count[0] * lats.Length * lons.Length];
                Check(NetCDF.nc_get_vara_double(ncid, varid, start, count, data));

                StringBuilder values = new StringBuilder();
                foreach (int x in xi)
                    foreach (int y in yi)
                        foreach (int t in ti)
                            Append(values, data[((t - ti[0]) * lats.Length + y) * lons.Length + x]);

                w.WriteStartElement("netcdf");
                WriteDimension(w, "time", ti.Count);
                WriteDimension(w, "lon", xi.Count);
                WriteDimension(w, "lat", yi.Count);
                WriteVariable(w, "lat", "lat", yi.ConvertAll(y => lats[y]));
                WriteVariable(w, "lon", "lon", xv);
                WriteVariable(w, "time", "time", ti.ConvertAll(t => (times[t] - times[0]).TotalHours));
                w.WriteStartElement("variable");
                w.WriteAttributeString("name", parameter);
                w.WriteAttributeString("shape", "lon lat time");
                w.WriteAttributeString("type", "float");
                w.WriteElementString("values", values.ToString());
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        /// <summary>Parses "yyyy-MM-ddTHH:mm:ss" with an optional suffix such as "UTC".</summary>
        public static DateTime ParseTime(string s)
        {
            return DateTime.ParseExact(s.Substring(0, 19), "s", Inv);
        }

        private static string FormatTime(DateTime t)
        {
            return t.ToString("s", Inv) + "UTC";
        }

        /// <summary>Eastward distance in degrees, in [0, 360).</summary>
        private static double East(double d)
        {
            d %= 360;
            return d < 0 ? d + 360 : d;
        }

        private static void Append(StringBuilder sb, double v)
        {
            if (sb.Length > 0)
                sb.Append(',');
            sb.Append(((float)v).ToString("R", Inv));
        }

        private static void WritePoint(XmlWriter w, string element, double lat, double lon)
        {
            w.WriteStartElement(element);
            w.WriteAttributeString("lat", lat.ToString("R", Inv));
            w.WriteAttributeString("lon", lon.ToString("R", Inv));
            w.WriteEndElement();
        }

        private static void WriteDimension(XmlWriter w, string name, int length)
        {
            w.WriteStartElement("dimension");
            w.WriteAttributeString("name", name);
            w.WriteAttributeString("length", length.ToString(Inv));
            w.WriteEndElement();
        }

        private static void WriteVariable(XmlWriter w, string name, string shape, List<double> values)
        {
            StringBuilder sb = new StringBuilder();
            foreach (double v in values)
                Append(sb, v);
            w.WriteStartElement("variable");
            w.WriteAttributeString("name", name);
            w.WriteAttributeString("shape", shape);
            w.WriteAttributeString("type", "float");
            w.WriteElementString("values", sb.ToString());
            w.WriteEndElement();
        }

        /// <summary>Converts "hours since 2008-01-01 00:00:00" (days, minutes, seconds too).</summary>
        private static DateTime[] ToTimes(string units, double[] values)
        {
            int since = units.IndexOf(" since ");
            string unit = units.Substring(0, since).Trim().ToLowerInvariant();
            DateTime origin = DateTime.Parse(units.Substring(since + 7).Trim(), Inv,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            double seconds = unit.StartsWith("day") ? 86400 : unit.StartsWith("hour") ? 3600
                : unit.StartsWith("min") ? 60 : 1;
            DateTime[] result = new DateTime[values.Length];
            for (int i = 0; i < values.Length; i++)
                result[i] = origin.AddSeconds(Math.Round(values[i] * seconds));
            return result;
        }

        /// <summary>Opens the file and returns the XML document (no declaration) that write writes.</summary>
        private string WriteXml(Action<int, XmlWriter> write)
        {
            int ncid = Open();
            try
            {
                StringWriter sw = new StringWriter(Inv);
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                XmlWriter w = XmlWriter.Create(sw, settings);
                write(ncid, w);
                w.Flush();
                return sw.ToString();
            }
            finally
            {
                NetCDF.nc_close(ncid);
            }
        }

        private int Open()
        {
            int ncid = 0;
            string p = path;
            Check(NetCDF.nc_open(ref p, 0, ref ncid));
            return ncid;
        }

        private static void Check(int status)
        {
            if (status != 0)
                throw new IOException("netCDF error " + status);
        }

        private static int[] GetDims(int ncid, int varid)
        {
            int ndims = 0, unused = 0;
            Check(NetCDF.nc_inq_varndims(ncid, varid, ref ndims));
            int[] dims = new int[ndims];
            Check(NetCDF.nc_inq_vardimid(ncid, varid, dims, ref unused));
            return dims;
        }

        private static int DimLength(int ncid, int dimid)
        {
            int length = 0;
            Check(NetCDF.nc_inq_dimlen(ncid, dimid, ref length));
            return length;
        }

        private static string DimName(int ncid, int dimid)
        {
            string name = null;
            Check(NetCDF.nc_inq_dimname(ncid, dimid, ref name));
            return name;
        }

        private static string VarName(int ncid, int varid)
        {
            string name = null;
            Check(NetCDF.nc_inq_varname(ncid, varid, ref name));
            return name;
        }

        private static int VarId(int ncid, string name)
        {
            int varid = 0;
            Check(NetCDF.nc_inq_varid(ncid, ref name, ref varid));
            return varid;
        }

        /// <summary>A text attribute, or null when there is none.</summary>
        private static string GetText(int ncid, int varid, string name)
        {
            string value = null;
            return NetCDF.nc_get_att_text(ncid, varid, ref name, ref value) == 0 ? value : null;
        }

        /// <summary>A numeric attribute as doubles, or null when there is none.</summary>
        private static double[] GetDoubles(int ncid, int varid, string name)
        {
            int length = 0;
            if (NetCDF.nc_inq_attlen(ncid, varid, ref name, ref length) != 0)
                return null;
            double[] values = new double[length];
            return NetCDF.nc_get_att_double(ncid, varid, ref name, values) == 0 ? values : null;
        }
    }
}
