/*
 * Supplies grid data sources from a saved data service response instead of the service. The file
 * holds the perform response document (namespace types, element response) of a request that ran the
 * metadata activity and one gzip-compressed grid data activity per parameter: the result named
 * getXmlDataOutput holds the Regime document (parameters, time series), and each other completed
 * result holds the gzip+base64 netcdf document of one parameter (dimensions time, lon, lat; time
 * in hours from the time series' dateFrom). The response may stand alone or inside its SOAP
 * envelope. The grid is the knots of the netcdf documents.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.DataEngine
{
    public class EsseResponseDataProvider : DataProvider
    {
        private const string TypesNamespace = "http://ogsadai.org.uk/namespaces/2005/10/types";

        /// <summary>
        /// Arrays [lon, lat] per time step, by parameter name.
        /// </summary>
        private Dictionary<string, IScalarArray2d[]> data = new Dictionary<string, IScalarArray2d[]>();
        private Dictionary<string, float[]> hours = new Dictionary<string, float[]>();
        private float[] lats, lons;

        private EsseResponseDataProvider(string homeDirectory, XmlElement response)
            : base(homeDirectory, false)
        {
            metadataProvider = new EsseMetadataProvider(homeDirectory, response);

            XmlNamespaceManager ns = new XmlNamespaceManager(response.OwnerDocument.NameTable);
            ns.AddNamespace("types", TypesNamespace);
            foreach (XmlElement result in response.SelectNodes("types:result[@status='COMPLETED']", ns))
            {
                if (result.GetAttribute("name") == "getXmlDataOutput")
                    continue;
                string name;
                float[] times;
                IScalarArray2d[] arrays = CDMDataSource.ParseCompressedCdm(result.InnerText.Trim(), out name, out lats, out lons, out times);
                data[name] = arrays;
                hours[name] = times;
            }
            if (data.Count == 0)
                throw new ApplicationException("The response holds no grid data");
        }

        /// <summary>
        /// Reads the saved response in the file.
        /// </summary>
        public EsseResponseDataProvider(string file, string homeDirectory)
            : this(homeDirectory, LoadResponse(file))
        {
        }

        public static DataProvider Create(string file, string homeDirectory)
        {
            return new EsseResponseDataProvider(file, homeDirectory);
        }

        private static XmlElement LoadResponse(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);
            XmlNodeList responses = doc.GetElementsByTagName("response", TypesNamespace);
            return responses.Count > 0 ? (XmlElement)responses[0] : doc.DocumentElement;
        }

        public override GeoPoint GridStep
        {
            get
            {
                return new GeoPoint(lats.Length > 1 ? Math.Abs(lats[1] - lats[0]) : 1f,
                    lons.Length > 1 ? lons[1] - lons[0] : 1f);
            }
        }

        public override GeoPoint GridMin
        {
            get { return new GeoPoint(Math.Min(lats[0], lats[lats.Length - 1]), lons[0]); }
        }

        /// <summary>
        /// A longitude axis going round the globe also covers its first meridian again.
        /// </summary>
        public override GeoPoint GridMax
        {
            get
            {
                float east = IsGlobal ? lons[0] + 360f : lons[lons.Length - 1];
                return new GeoPoint(Math.Max(lats[0], lats[lats.Length - 1]), east);
            }
        }

        private bool IsGlobal
        {
            get { return Math.Abs(lons.Length * GridStep.Longitude - 360f) < 1e-3f; }
        }

        /// <summary>
        /// The source for the file's last time step at or before the moment; a vector parameter
        /// joins the sources of its components.
        /// </summary>
        public override IGrid2dDataSource CreateDataSource(EsseParameterDescription parameter, DateTime when)
        {
            if (parameter.Dimension == 2)
                return new VirtualParameterVector2dDataSource(this, parameter, GridMin, GridMax, when);
            IScalarArray2d[] arrays;
            if (!data.TryGetValue(parameter.Name, out arrays))
                throw new DataIsNotAvailableException();
            float[] h = hours[parameter.Name];
            int step = 0;
            while (step + 1 < h.Length && TimeMin.AddHours(h[step + 1]) <= when)
                step++;
            return new ResponseDataSource(this, parameter, arrays[step], TimeMin.AddHours(h[step]));
        }

        /// <summary>
        /// One time step of one parameter. The base class clips a region to the data and splits it
        /// at the dateline; each simple piece is cut from the array here.
        /// </summary>
        private class ResponseDataSource : EsseBaseDataSource, IGrid2dDataSource, IDataSource
        {
            private IScalarArray2d array;

            public ResponseDataSource(EsseResponseDataProvider provider, EsseParameterDescription parameter,
                IScalarArray2d array, DateTime date)
                : base(provider, parameter, provider.GridMin, provider.GridMax, date)
            {
                this.array = array;
            }

            protected override IScalarArray2d[] GetArraysFromSource(EsseWebServiceDataProvider esseProvider,
                EsseParameterDescription parameter, float lat0, float lat1, int latPoints,
                float lon0, float lon1, int lonPoints, DateTime dateTime, int stepInMin)
            {
                return new IScalarArray2d[] { Cut(new GeoRect(lon0, lon1, lat0, lat1)).Data };
            }

            protected override object GetData(EsseParameterDescription parameter, GeoRect region, DateTime date)
            {
                return Cut(region);
            }

            /// <summary>
            /// The knots inside a region that does not cross the dateline; on a global axis the
            /// columns wrap round.
            /// </summary>
            private GeoUniformScalarField2d Cut(GeoRect region)
            {
                int width = array.Width, height = array.Height;
                double west = East(region.LeftLongitude - lonMin);
                double east = East(region.RightLongitude - lonMin);
                if (east <= west)
                    east += 360;
                int i0 = (int)Math.Ceiling(west / lonStep - 1e-4);
                int i1 = (int)Math.Floor(east / lonStep + 1e-4);
                if (width * lonStep < 360 - 1e-3)
                    i1 = Math.Min(i1, width - 1);
                int j0 = Math.Max(0, (int)Math.Ceiling((region.BottomLatitude - latMin) / latStep - 1e-4));
                int j1 = Math.Min(height - 1, (int)Math.Floor((region.TopLatitude - latMin) / latStep + 1e-4));
                if (i1 < i0 || j1 < j0)
                    throw new DataIsNotAvailableException();

                double[,] cut = new double[i1 - i0 + 1, j1 - j0 + 1];
                for (int i = i0; i <= i1; i++)
                    for (int j = j0; j <= j1; j++)
                        cut[i - i0, j - j0] = array[i % width, j];
                GeoUniformGrid2d grid = new GeoUniformGrid2d(
                    new UniformGrid1d(cut.GetLength(0), lonMin + i0 * lonStep, lonStep),
                    new UniformGrid1d(cut.GetLength(1), latMin + j0 * latStep, latStep));
                return new GeoUniformScalarField2d(grid, new ScalarArray2d(cut));
            }

            private static double East(double d)
            {
                d %= 360;
                return d < 0 ? d + 360 : d;
            }
        }
    }
}
