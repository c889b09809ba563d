/*
 * Delivers gridded fields for a latitude/longitude region at one date and time, keeping whole days
 * of data in per-time-step cache files. DataSource holds the region bounds, grid steps and date.
 * EsseBaseDataSource splits a request that GetSimpleRects breaks into more than one rectangle and
 * joins the pieces. For each piece it loads the cached block, and when parts are missing it asks a
 * subclass for a whole day of arrays and writes every step into its own file, with one monitor per
 * provider around all cache work. CDMDataSource obtains those arrays through a gzip-compressed XML
 * data service request, and VirtualParameterVector2dDataSource pairs two component sources into a
 * vector field.
 */
namespace VisualEsse.DataEngine
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.IO.Compression;

    using VisualEsse.DataEngine.Types;

    using DAI.ClientToolkit;

    using System.Windows.Forms;

	using System.Xml;
	using System.Xml.XPath;


	/// <summary>
	/// Base for all sources: keeps the explored region as separate min/max values plus grid steps
	/// and a date, which the subclasses turn into grids and field requests.
	/// </summary>
	public abstract class DataSource : IDisposable
	{
		protected double		latMin;
		protected double		latMax;
		protected double		lonMin;
		protected double		lonMax;

        protected double latStep = 2.5;
        protected double lonStep = 2.5;

		protected DateTime		date;

		protected DataProvider	provider;

		public DataSource(DataProvider provider, GeoPoint min, GeoPoint max, GeoPoint step, DateTime when)
		{
			this.provider = provider;

			lonMin = min.Longitude;
			lonMax = max.Longitude;
			latMin = min.Latitude;
            latMax = max.Latitude;
            // Grid steps are taken from the provider rather than from the step argument, so every
            // source of one provider uses the provider's knot spacing.
            lonStep = provider.GridStep.Longitude;
            latStep = provider.GridStep.Latitude; 
            date = when;
		}

		[
			Category("Explored region"),
			Description("Minimal latitude value that specifies lower boundary of the explored region.")
		]
		public double LatitudeMin
		{
			get { return latMin; }
			set
            {
                // Equal values are refused as well, so after a set through these properties the
                // latitude range has positive extent.
                if (value >= latMax)
                    throw new Exception("Minimal value must be less than maximal");
                else
                    latMin = value;
            }
		}

		[
			Category("Explored region"),
			Description("Maximal latitude value that specifies upper boundary of the explored region.")
		]
		public double LatitudeMax
		{
			get { return latMax; }
			set
            {
                if (value <= latMin)
                    throw new Exception("Minimal value must be less than maximal");
                else
                    latMax = value;
            }
		}

		[
			Category("Explored region"),
			Description("Minimal longitude value that specifies left boundary of the explored region.")
		]
		public double LongitudeMin
		{
			get { return lonMin; }
			set
            {
                // The longitude check compares plain values with no wrap-around, so a region
                // running across the seam cannot be expressed as lonMin > lonMax here.
                if (value >= lonMax)
                    throw new Exception("Minimal value must be less than maximal");
                else
                    lonMin = value;
            }
		}

		[
			Category("Explored region"),
			Description("Maximal longitude value that specifies right boundary of the explored region.")
		]
		public double LongitudeMax
		{
			get { return lonMax; }
			set
            {
                if (value <= lonMin)
                    throw new Exception("Minimal value must be less than maximal");
                else
                    lonMax = value;
            }
		}

		[
			Browsable(false)
		]
		public GeoRect DataDefinitionRectangle
		{
			// Bounds are narrowed to float, and GeoRect takes them in the order lonMin, lonMax,
			// latMin, latMax.
			get { return new GeoRect((float)lonMin, (float)lonMax, (float)latMin, (float)latMax); }
		}

		[
			Category("Explored region"),
			Description("Current date and time."),
			DisplayName("Current date/time")
		]
		public DateTime CurrentDateTime
		{
			get { return date; }
			set
            {
                // Only the year is checked; any date from 1973 on is accepted with its time of day
                // unchanged.
                if (value.Year < 1973)
                    throw new Exception("Wrong date");
                else
                    date = value;
            }
		}

		#region IDisposable

		/// <summary>
		/// No-op by default; sources that own other sources override it to release them.
		/// </summary>
		public virtual void Dispose() { }

		#endregion IDisposable
	}

	#region Esse datasources

	/// <summary>
	/// Scalar source over the provider's global cached grid: reads a region from the cache file of
	/// its date, filling gaps first through GetArraysFromSource, and joins pieces split at the
	/// longitude seam.
	/// </summary>
	public abstract class EsseBaseDataSource : DataSource
	{
		protected EsseParameterDescription			parameter;

        #region GetArraysFromSource

        /// <summary>
        /// Must return one array per time step of the day starting at dateTime, each lonPoints by
        /// latPoints, as a ScalarArray2d[] instance, because the caller casts the result and writes
        /// entry k into the cache file of step k.
        /// </summary>
        protected abstract IScalarArray2d[] GetArraysFromSource(EsseWebServiceDataProvider esseProvider,
            EsseParameterDescription parameter, float lat0, float lat1, int latPoints, 
            float lon0, float lon1, int lonPoints,
            DateTime dateTime, int stepInMin);

        #endregion GetArraysFromSource

        public EsseBaseDataSource(DataProvider provider, EsseParameterDescription parameter, GeoPoint min, GeoPoint max, DateTime date)
			: base(provider, min, max, provider.GridStep, date)
		{
            this.parameter = parameter;
		}

        #region IDataSource Members

		/// <summary>
		/// Knot count per axis is the truncated extent over the step plus one, e.g. longitudes -180
		/// to 180 at 2.5 give 144 + 1 = 145 knots.
		/// </summary>
		public IGrid2d GetGrid()
		{
            return new UniformGrid2d(
                new UniformGrid1d((int)((lonMax - lonMin) / lonStep) + 1, lonMin, lonStep),
                new UniformGrid1d((int)((latMax - latMin) / latStep) + 1, latMin, latStep));
		}

        /// <summary>
        /// Clips the request to the defined rectangle; only the first intersection piece is used,
        /// and an empty intersection raises DataIsNotAvailableException.
        /// </summary>
        public object GetData(GeoRect region)
        {
            GeoRect definedRect = DataDefinitionRectangle;
            GeoRect[] intersection = GeoRect.Intersect(definedRect, region);
            if (intersection.Length == 0) throw new DataIsNotAvailableException();

            GeoRect[] rects = intersection[0].GetSimpleRects();

            // The western piece first: it brings the -180 column that the eastern piece repeats at +180.
            GeoUniformScalarField2d field2 = rects.Length > 1 ? (GeoUniformScalarField2d)GetData(parameter, rects[1], date) : null;
            GeoUniformScalarField2d field1 = (GeoUniformScalarField2d)GetData(parameter, rects[0], date);

            if (rects.Length > 1)
            {
                // The joined width is w1 + w2 - 1: field1's last column is dropped and field2
                // starts in its place, e.g. widths 73 and 72 give 144 columns with field2 in
                // columns 72 to 143; latitudes and origin come from field1.
                GeoUniformGrid2d grid = new GeoUniformGrid2d(
                    new UniformGrid1d(field1.GeoGrid.Width + field2.GeoGrid.Width - 1,
                    field1.GeoGrid.Longitudes.Origin, field1.GeoGrid.LongStep), field1.GeoGrid.Y);

                ScalarArray2d array = new ScalarArray2d(grid.Width, grid.Height);

                double[,] data = array.Data;

                // Both pieces are assumed to have the joined grid's height, since rows are copied
                // by index from each.
                for (int i = 0;  i < field1.GeoGrid.Width - 1; i++ )
                    for (int j = 0; j < grid.Height; j++ )
                        data[i, j] = field1.Data[i, j];

                for (int i = 0, offset = field1.GeoGrid.Width - 1; i < field2.GeoGrid.Width; i++, offset++)
                    for (int j = 0; j < grid.Height; j++)
                        data[offset, j] = field2.Data[i, j];

                return new GeoUniformScalarField2d(grid, array);
            }

            return field1;
        }

        #endregion

        /// <summary>
        /// Maps the region to indices in the provider's global array, makes sure that block is
        /// present in the date's cache file, then loads it as a georeferenced field.
        /// </summary>
        protected virtual object GetData(EsseParameterDescription parameter, GeoRect region, DateTime date)
		{
			// Midnight of the requested day; whole-day fetches start here so one request fills
			// every time step's file.
			DateTime dayStart = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
			ArrayStorage array = null;

            EsseWebServiceDataProvider esseProvider = (EsseWebServiceDataProvider)provider;
            // One fetch at a time per provider: a second fetch of the day (a layer's build and its
            // value watcher run at once) would open the day's cache files while this one fills them.
            System.Threading.Monitor.Enter(provider);

			try
            {
                List<Rectangle> unpresented = null;

                #region Get region indices

                GeoPoint min = provider.GlobalMin;
                GeoPoint max = provider.GlobalMax;
                
                // Global array size is the global extent over the grid step, truncated, e.g. 360
                // degrees at 2.5 gives 144 columns, so no duplicate column exists for the closing
                // meridian.
                int arrayWidth = (int)(GeoPoint.GetWidthLongitude(min, max) / provider.GridStep.Longitude);
                int arrayHeight = (int)(GeoPoint.GetHeightLatitude(min, max) / provider.GridStep.Latitude);

                float dLat, dLon;

                GeoPoint.CircleDistance(min, region.LowerLeft, out dLat, out dLon);

                Point pointMin = new Point();
                // Ceiling for the lower corner and Floor for the upper corner keep only knots
                // inside the region, e.g. dLon 3.0 at step 2.5 gives index 2, the knot 5 degrees
                // from the global minimum.
                pointMin.X = (int)Math.Ceiling(dLon / lonStep);
                pointMin.Y = (int)Math.Ceiling(dLat / latStep);

                GeoPoint.CircleDistance(min, region.UpperRight, out dLat, out dLon);

                // A zero distance to the upper-right corner means the right edge lies on the
                // global minimum's meridian, so it is taken as the last column instead, e.g. step
                // 2.5 gives 357.5 and index 143.
                if (dLon == 0f)
                    dLon = 360f - (float)lonStep;

                Point pointMax = new Point();
                pointMax.X = (int)Math.Floor(dLon / lonStep);
                // The storage has no row at +90.
                pointMax.Y = Math.Min((int)Math.Floor(dLat / latStep), arrayHeight - 1);

                // Inclusive index counts; pointMin 2 and pointMax 5 give 4 knots.
                int height = pointMax.Y - pointMin.Y + 1;
                int width = pointMax.X - pointMin.X + 1;
                
                #endregion Get region indices

                ICache cache = esseProvider.Cache;

                // Each parameter and time step has its own cache file holding the full global
                // array.
                CacheKey key = GetCacheKey(date, parameter);

                // A null stream is treated as no cache file for this date yet.
                Stream stream = cache.OpenFile(key, FileAccess.Read);

                if (stream != null)
                {
                    try
                    {
                        // If the stored file cannot be read as an array, the stream is set to null
                        // so the file is created afresh below.
                        array = new ArrayStorage(stream, arrayWidth, arrayHeight);
                    }
                    catch
                    {
                        if (array != null)
                            array.Dispose();
                        
                        stream = null;
                    }

                    if (stream != null)
                    {
                        // A null result means the whole requested block is already cached and the
                        // read-only storage stays open for the load; otherwise it is disposed and
                        // reopened for writing.
                        unpresented = array.GetUnpresentedBoundingBoxes(pointMin.X, pointMin.Y, width, height);

                        if (unpresented != null)
                            array.Dispose();
                    }
                }
                
                if (stream == null) 
                {
                    // A new file has nothing present, so the requested block's missing boxes are
                    // computed on the empty storage.
                    stream = cache.CreateFile(key, FileAccess.ReadWrite);

                    // для всего дня
                    array = new ArrayStorage(stream, arrayWidth, arrayHeight);

                    unpresented = array.GetUnpresentedBoundingBoxes(pointMin.X, pointMin.Y, width, height);
                }
                else if (unpresented != null)
                {
                    stream = cache.OpenFile(key, FileAccess.ReadWrite);
                    array = new ArrayStorage(stream, arrayWidth, arrayHeight);
                }

                if (unpresented != null)
                {
                    // Steps per day by integer division, e.g. a 360-minute step gives 4; a step
                    // that does not divide 1440 leaves the remainder of the day unfetched.
                    int stepInMinutes = (int)provider.TimeStep.TotalMinutes;
                    int steps = 1440 / stepInMinutes;

                    ArrayStorage[] arrays = new ArrayStorage[steps];

                    DateTime time = dayStart;
                    int indexDate = 0;

                    // Opens or creates the cache file of every step of the day; when the step time
                    // equals the requested date, that slot reuses the storage already open instead
                    // of opening the same file twice.
                    for (int step = 0; step < steps; step++)
                    {
                        if (time != date)
                        {
                            key = GetCacheKey(time, parameter);
                            stream = cache.OpenOrCreateFile(key, FileAccess.ReadWrite);
                            arrays[step] = new ArrayStorage(stream, arrayWidth, arrayHeight);
                        }
                        else
                        {
                            indexDate = step;
                            arrays[indexDate] = array;
                        }

                        time += provider.TimeStep;
                    }

                    try
                    {

                        // Each missing box is fetched once for the whole day and written at the
                        // same global indices into every step's file, so later requests for other
                        // hours of the day find it cached.
                        foreach (Rectangle rect in unpresented)
                        {
                            // Corner indices become coordinates with X as longitude and Y as
                            // latitude, matching the arguments passed to the fetch.
                            PointF pointStart = GlobalIndicesToLatLon(rect.X, rect.Y);
                            PointF pointEnd = GlobalIndicesToLatLon(rect.X + rect.Width - 1, rect.Y + rect.Height - 1);

                            ScalarArray2d[] dataAll = (ScalarArray2d[])GetArraysFromSource(
                                esseProvider, parameter, pointStart.Y, pointEnd.Y, rect.Height,
                                pointStart.X, pointEnd.X, rect.Width, dayStart, stepInMinutes);
                            
                            for (int step = 0; step < steps; step++)
                            {
                                arrays[step].SaveData(rect.X, rect.Y, dataAll[step].Data);
                            }
                        }
                    }
                    finally
                    {
                        // Every step's storage except the requested date's is closed here; that
                        // one stays open for the load below and is released in the outer finally.
                        for (int step = 0; step < steps; step++)
                            if (step != indexDate)
                                arrays[step].Dispose();
                    }
                }

                double[,] data0 = null;
                
                // A region whose right edge is at -180 needs the closing +180 column, which the
                // storage lacks, so column 0 (the -180 column) is read and appended; if that read
                // fails the data is used without it.
                if (region.UpperRight.Longitude == -180f)
                {
                    try
                    {
                        data0 = array.LoadData(0, pointMin.Y, 1, height); // левая грань массива
                    }
                    catch
                    {
                    }
                }

                double[,] data = array.LoadData(pointMin.X, pointMin.Y, width, height);

                if (data0 != null)
                {
                    // One extra column on the east, e.g. width 5 becomes 6 with column 5 copied
                    // from global column 0.
                    double[,] newData = new double[data.GetLength(0) + 1, data.GetLength(1)];

                    for (int x = 0; x < data.GetLength(0); x++)
                        for (int y = 0; y < data.GetLength(1); y++)
                            newData[x, y] = data[x, y];

                    int xStart = data.GetLength(0);
                    
                    for (int y = 0; y < data.GetLength(1); y++)
                        newData[xStart, y] = data0[0, y];

                    data = newData;
                }

                // Origin is the global minimum plus the first index times the step, e.g. -180 + 4
                // * 2.5 = -170.
                float originLon = (float)(min.Longitude + pointMin.X * lonStep);
                float originLat = (float)(min.Latitude + pointMin.Y * latStep);

                GeoUniformGrid2d grid = new GeoUniformGrid2d(new UniformGrid1d(data.GetLength(0), originLon, lonStep), new UniformGrid1d(data.GetLength(1), originLat, latStep));

                return new GeoUniformScalarField2d(grid, new ScalarArray2d(data));
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the message, so
                // callers see neither the original type nor its stack.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on success and failure alike, so the storage is closed and the provider's
                // monitor is released.
                if (array != null)
                {
                    array.Dispose();
                }
                System.Threading.Monitor.Exit(provider);
            }
		}

        /// <summary>
        /// Global indices to coordinates with X as longitude, e.g. (2, 3) with minimum (-180, -90)
        /// and step 2.5 gives (-175, -82.5).
        /// </summary>
        protected PointF GlobalIndicesToLatLon(int i, int j)
        {
            GeoPoint min = provider.GlobalMin;

            double lon = min.Longitude + i * lonStep;
            double lat = min.Latitude + j * latStep;

            return new PointF((float)lon, (float)lat);
        }

        /// <summary>
        /// Floors so a coordinate maps to the knot at or west/south of it, e.g. longitude -176
        /// gives (4 / 2.5) floored = 1.
        /// </summary>
        protected Point LatLonToGlobalIndices(double lat, double lon)
        {
            GeoPoint min = provider.GlobalMin;

            int i = (int)Math.Floor((lon - min.Longitude) / lonStep);
            int j = (int)Math.Floor((lat - min.Latitude) / latStep);

            return new Point(i, j);
        }

        protected CacheKey GetCacheKey(DateTime date, EsseParameterDescription parameter)
		{
			return EsseParametersCache.CreateKey(parameter, date);
		}

		#region IDataSource implementation

		/// <summary>
		/// Reads the whole defined rectangle at the current date directly, without the intersection
		/// and seam join of GetData(region).
		/// </summary>
		public object GetData()
		{
            return GetData(parameter, DataDefinitionRectangle, date);
		}

		#endregion IDataSource implementation
    }

    /// <summary>
    /// Gets each day of arrays from the provider's web service through
    /// EsseDataSource.GetDataArrayForTheDay with the provider's URL, resource and source string.
    /// </summary>
    internal class EsseWebServiceDataSource : EsseBaseDataSource, IGrid2dDataSource, IDataSource
    {
        public EsseWebServiceDataSource(DataProvider provider, EsseParameterDescription parameter, GeoPoint min, GeoPoint max, DateTime date)
            : base(provider, parameter, min, max,date)
        {
        }

        protected override IScalarArray2d[] GetArraysFromSource(EsseWebServiceDataProvider esseProvider,
            EsseParameterDescription parameter, float lat0, float lat1, int height,
            float lon0, float lon1, int width,
            DateTime dayStart, int stepInMin)
        {
            return EsseDataSource.GetDataArrayForTheDay(esseProvider.DataServiceUrl,
                esseProvider.ResourceName,
                esseProvider.DataSourceString,
                parameter,
                lat0, lat1, height,
                lon0, lon1, width,
                dayStart, stepInMin);
        }
    }

    /// <summary>
    /// Vector source built from two scalar component sources of the same provider: component 0
    /// gives the first vector coordinate and component 1 the second.
    /// </summary>
    public class VirtualParameterVector2dDataSource : DataSource, IGrid2dDataSource, IDataSource
    {
        IGrid2dDataSource[] components;

        public VirtualParameterVector2dDataSource(DataProvider provider, EsseParameterDescription parameter, GeoPoint min, GeoPoint max, DateTime date) :
            base(provider, min, max, provider.GridStep, date)
        {
            // The check runs only in debug builds; only components 0 and 1 are read by GetData.
            Debug.Assert(parameter.Dimension == 2, "Virtual Parameter should have dimension equal 2");

            components = new IGrid2dDataSource[parameter.Components.Length];
            for (int i = 0; i < parameter.Components.Length; i++)
            {
                EsseParameterDescription description = parameter.Components[i];
                components[i] = provider.CreateDataSource(description, date);
            }
        }

        #region IDataSource Members

        public IGrid2d GetGrid()
        {
            return new UniformGrid2d(
                new UniformGrid1d((int)((lonMax - lonMin) / lonStep) + 1, lonMin, lonStep),
                new UniformGrid1d((int)((latMax - latMin) / latStep) + 1, latMin, latStep));
        }

        public GeoRect DataDefinitionRectangle
        {
            get { return new GeoRect((float)lonMin, (float)lonMax, (float)latMin, (float)latMax); }
        }

        public object GetData(GeoRect region)
        {
            GeoUniformScalarField2d u = components[0].GetData(region) as GeoUniformScalarField2d;
            GeoUniformScalarField2d v = components[1].GetData(region) as GeoUniformScalarField2d;

            if (u == null || v == null)
                throw new ApplicationException("Components of virtual parameter must be scalar field");

            // The grid and size come from the first component; the second is indexed with the same
            // indices, so both must have matching grids.
            GeoUniformGrid2d grid = u.GeoGrid;
            Vector2dArray2d vf = new Vector2dArray2d(u.Grid.Width, u.Grid.Height);

            Vector2d[,] vfData = vf.Data;
            IScalarArray2d ud = u.Data;
            IScalarArray2d vd = v.Data;

            for (int i = 0; i < vfData.GetLength(0); i++)
            {
                for (int j = 0; j < vfData.GetLength(1); j++)
                { 
                    vfData[i, j] = new Vector2d(ud[i,j], vd[i,j]);
                }
            }

            return new GeoUniformVector2dField2d(grid, vf);
        }

        /// <summary>
        /// Same pairing as above, but each component reads its whole defined region.
        /// </summary>
        public object GetData()
        {
            GeoUniformScalarField2d u = ((IDataSource)components[0]).GetData() as GeoUniformScalarField2d;
            GeoUniformScalarField2d v = ((IDataSource)components[1]).GetData() as GeoUniformScalarField2d;

            if (u == null || v == null)
                throw new ApplicationException("Components of virtual parameter must be scalar field");

            GeoUniformGrid2d grid = u.GeoGrid;
            Vector2dArray2d vf = new Vector2dArray2d(u.Grid.Width, u.Grid.Height);

            Vector2d[,] vfData = vf.Data;
            IScalarArray2d ud = u.Data;
            IScalarArray2d vd = v.Data;

            for (int i = 0; i < vfData.GetLength(0); i++)
            {
                for (int j = 0; j < vfData.GetLength(1); j++)
                {
                    vfData[i, j] = new Vector2d(ud[i, j], vd[i, j]);
                }
            }

            return new GeoUniformVector2dField2d(grid, vf);
        }

        #endregion IDataSource implementation

        /// <summary>
        /// Releases the component sources that implement IDisposable.
        /// </summary>
        public override void Dispose()
        {
            foreach (IGrid2dDataSource source in components)
            {
                if (source is IDisposable)
                    ((IDisposable)source).Dispose();
            }
        }
    }


    #endregion Esse datasources

    /// <summary>
    /// Gets each day of arrays from a data service request that returns the data as compressed XML.
    /// </summary>
    public class CDMDataSource : EsseBaseDataSource, IGrid2dDataSource, IDataSource
    {
        public CDMDataSource(DataProvider provider, EsseParameterDescription parameter, GeoPoint min, GeoPoint max, DateTime date)
            : base(provider, parameter, min, max, date)
        {
        }

        protected override IScalarArray2d[] GetArraysFromSource(EsseWebServiceDataProvider esseProvider, EsseParameterDescription parameter, float lat0, float lat1, int latPoints, float lon0, float lon1, int lonPoints, DateTime dateTime, int stepInMin)
        {
            return GetArrays(esseProvider.DataServiceUrl, esseProvider.ResourceName, esseProvider.DataSourceString,
                parameter, lat0, lat1, lon0, lon1, dateTime, stepInMin);
        }

        /// <summary>
        /// Sends one request of two activities, reading the data into the stream XmlData and
        /// gzip-compressing it into XmlDataCompressed, then parses the base64 text of that result.
        /// </summary>
        internal static IScalarArray2d[] GetArrays(string service, string resource, string esseSource,
            EsseParameterDescription parameter, float lat0, float lat1, float lon0, float lon1, DateTime dateTime, int stepInMin)
        {

            DataService dataService = new DataService(service);
            DataServiceResource dataServiceResource = dataService.DataServiceResource(resource);

            object [] requests = new object[2];
		
			#region request
			object [] inputs = new object[8];

			inputs[0] = new GetCdmDataActivityTypeOutput("XmlData");
			inputs[1] = new GetCdmDataActivityTypeValue("source",esseSource);
			// Times are sent in sortable format with the literal suffix UTC.
			string dateStr = dateTime.ToString("s") + "UTC";
            // The end time is the last step of the day, e.g. a 360-minute step gives start plus
            // 1080 minutes, six o'clock in the evening.
            DateTime nextDay = dateTime.AddDays((1440 - stepInMin) / 1440.0);
			string nextDayStr = nextDay.ToString("s")+ "UTC";
            inputs[2] = new GetCdmDataActivityTypeRange("time", dateStr, nextDayStr, stepInMin.ToString());
            inputs[3] = new GetCdmDataActivityTypeValue("name", parameter.Name);
            inputs[4] = new GetCdmDataActivityTypeValue("verticalCoord", parameter.VerticalCoord.Name);
            inputs[5] = new GetCdmDataActivityTypeValue("level", parameter.Level.ToString());
			// Invariant culture keeps the decimal point a dot whatever the machine's locale; the
			// empty third value leaves the coordinate step unset.
			inputs[6] = new GetCdmDataActivityTypeRange("lat",lat0.ToString(CultureInfo.InvariantCulture),lat1.ToString(CultureInfo.InvariantCulture),"");
			inputs[7] = new GetCdmDataActivityTypeRange("lon",lon0.ToString(CultureInfo.InvariantCulture),lon1.ToString(CultureInfo.InvariantCulture),"");

			requests[0] = new GetCdmDataActivityType("DataToXml", inputs);

			requests[1] = new GZIPCompressionType("gzip", "XmlData","XmlDataCompressed",GZIPCompressionTypeSettingsChecksum.adler32);

			#endregion

			DateTime _start = DateTime.Now;
				XmlElement _result=dataServiceResource.Perform(new PerformType(null,  null ,requests ));
			DateTime _end = DateTime.Now;

			//get base64 string
			XmlNamespaceManager _xmlns = new XmlNamespaceManager(new NameTable());
			_xmlns.AddNamespace("types","http://ogsadai.org.uk/namespaces/2005/10/types");
			// The compressed data is the text of the result element named XmlDataCompressed in the
			// types namespace.
			string compressedXml = ((XmlElement)_result.SelectSingleNode("//types:result[@name='XmlDataCompressed']",_xmlns)).InnerText;
			string name;
			float[] lats, lons, times;
			return ParseCompressedCdm(compressedXml, out name, out lats, out lons, out times);
		}

		/// <summary>
		/// Reads the gzip+base64 netcdf document of a grid data result: one array per time step,
		/// filled [lon, lat] with longitudes ascending. Gives the data variable's name and the
		/// latitudes and (ascending) longitudes of the arrays' knots and the time variable's values.
		/// </summary>
		internal static IScalarArray2d[] ParseCompressedCdm(string compressedXml, out string name, out float[] lats, out float[] lons, out float[] times)
		{
			// Base64 decode, then gzip decompress, then read as XML.
			Stream stream = new GZipStream(new MemoryStream(Convert.FromBase64String(compressedXml)), CompressionMode.Decompress);
			XmlReader reader = XmlReader.Create(new StreamReader(stream));

            #region parse xml
            // начало cdm-коллекции <netcdf>
            if(!reader.ReadToFollowing("netcdf"))
				throw new Exception("netcdf element not found");

            #region Define dimensions

            // Dimensions are read in the fixed order time, longitude, latitude, and variables
            // below as latitude, longitude, time and data; each constructor moves forward to the
            // next element of its kind, so the document must keep this order.
            CdmDimension timeCdm = new CdmDimension(reader);
            CdmDimension lonCdm = new CdmDimension(reader);
            CdmDimension latCdm = new CdmDimension(reader);

            #endregion Define dimensions

            #region Define variables

            CdmVariable latValues = new CdmVariable(reader);
            CdmVariable lonValues = new CdmVariable(reader);
            CdmVariable timeValues = new CdmVariable(reader);

            CdmVariable dataVal = new CdmVariable(reader);

            #endregion Define variables

            float[] data = dataVal.ParseValues();
            name = dataVal.Name;
            lats = latValues.ParseValues();
            lons = lonValues.ParseValues();
            times = timeValues.ParseValues();
            // Longitudes are turned ascending so they match the array columns, which are mirrored
            // below in the same case.
            if (!lonValues.IsAscendingOrder)
                Array.Reverse(lons);

            // Lengths are multiplied as long so large grids cannot overflow; the product must
            // equal the number of data values exactly.
            if (timeCdm.Length <= 0 || latCdm.Length <= 0 || lonCdm.Length <= 0 ||
                (long)latCdm.Length * lonCdm.Length > data.Length ||
                (long)latCdm.Length * lonCdm.Length * timeCdm.Length != data.Length)
                throw new Exception("dimension lengths do not match data values");

            ScalarArray2d[] arrays = new ScalarArray2d[timeCdm.Length];

            int indData = 0;


            // Values arrive with longitude outermost, then latitude, then time innermost, e.g. 2
            // longitudes, 3 latitudes and 4 times put value ((lon * 3) + lat) * 4 + t into array t
            // at [lon, lat].
            if (timeCdm.Length > 1)
            {
                double[][,] dataAll = new double[timeCdm.Length][,];

                for (int i = 0; i < timeCdm.Length; i++)
                {
                    dataAll[i] = new double[lonCdm.Length, latCdm.Length];
                    arrays[i] = new ScalarArray2d(dataAll[i]);
                }

                if (lonValues.IsAscendingOrder)
                {
                    for (int lon = 0; lon < lonCdm.Length; lon++)
                    {
                        for (int lat = 0; lat < latCdm.Length; lat++)
                        {
                            for (int t = 0; t < timeCdm.Length; t++)
                            {
                                dataAll[t][lon, lat] = data[indData++];
                            }
                        }
                    }
                }
                else
                {
                    // перевернуть горизонтаально
                    int lon2 = lonCdm.Length - 1;

                    // With descending longitudes, value index lon goes to column lon2 - lon, e.g.
                    // with 144 columns the first longitude lands in column 143.
                    for (int lon = 0; lon < lonCdm.Length; lon++)
                    {
                        for (int lat = 0; lat < latCdm.Length; lat++)
                        {
                            for (int t = 0; t < timeCdm.Length; t++)
                            {
                                dataAll[t][lon2 - lon, lat] = data[indData++];
                            }
                        }
                    }
                }
            }
            else
            {
                // With one time step the values run longitude outermost and latitude inner, one
                // array in all.
                double[,] d = new double[lonCdm.Length, latCdm.Length];

                arrays[0] = new ScalarArray2d(d);

                if (lonValues.IsAscendingOrder)
                {
                    for (int lon = 0; lon < lonCdm.Length; lon++)
                    {
                        for (int lat = 0; lat < latCdm.Length; lat++)
                        {
                            d[lon, lat] = data[indData++];
                        }
                    }
                }
                else
                {
                    // перевернуть горизонтаально
                    int lon2 = lonCdm.Length - 1;

                    for (int lon = 0; lon < lonCdm.Length; lon++)
                    {
                        for (int lat = 0; lat < latCdm.Length; lat++)
                        {
                            d[lon2 - lon, lat] = data[indData++];
                        }
                    }
                }
            }


            #endregion parse xml

            return arrays;
		}

		#region class CdmDimension

		/// <summary>
		/// Reads the name and length attributes of one dimension element.
		/// </summary>
		class CdmDimension
		{
			string name;
			int length;

			public CdmDimension(XmlReader reader)
			{
				// When the reader is not already on a dimension element it moves forward to the
				// next one.
				if(reader.Name != "dimension")
					if(!reader.ReadToFollowing("dimension"))
						throw new Exception("dimension exprected");

				if(!reader.HasAttributes)
					throw new Exception("dimension should have attributes");

				name = reader.GetAttribute("name");
				// Int32.Parse throws when the length attribute is absent or not an integer.
				length = Int32.Parse(reader.GetAttribute("length"));

				// Steps past the element so the next reader looks for the following dimension.
				reader.Read();
			}

			public string Name { get { return name; } }
			public int Length { get { return length; } }
		}

		#endregion class CdmDimension

		#region class CdmVariable

		class CdmVariable
		{
			string name;
			string values;

			/// <summary>
			/// Keeps a variable's name and the raw text of its values child as one comma-separated
			/// string.
			/// </summary>
			public CdmVariable(XmlReader reader)
			{
				if(reader.Name != "variable")
					if(!reader.ReadToFollowing("variable"))
						throw new Exception("variable exprected");

				if(!reader.HasAttributes)
					throw new Exception("variable should have attributes");

				name = reader.GetAttribute("name");

				if(!reader.ReadToDescendant("values"))
					throw new Exception("variable should have values");

				// Moves onto the text node inside the values element, whose Value is the list.
				reader.Read();
				values = reader.Value;
			}

			public string Name { get { return name; } }
			public string Values { get { return values; } }

			public float [] ParseValues()
			{
				// Each comma-separated entry is parsed with the invariant culture; an empty entry
				// makes Single.Parse throw.
				string [] fs = values.Split(new Char [] {','});
				float [] res = new float[fs.Length];
				for(int i=0;i<fs.Length;i++)
				{
					res[i] = Single.Parse(fs[i],System.Globalization.CultureInfo.InvariantCulture);
				}
				return res;
			}

			public bool IsAscendingOrder
			{
				get
				{
					// Only the first two values are compared, and splitting at most three pieces
					// avoids splitting the whole list; fewer than two values count as ascending,
					// and equal first values count as descending, e.g. "10,7.5,5" gives false.
					string[] values = this.values.Split(new Char[] { ',' }, 3 /* count */, StringSplitOptions.None);
					if (values.Length < 2)
						return true;

					float first = Single.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture);
					float second = Single.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture);

					return second > first;
				}
			}
		}

		#endregion class CdmVariable
    }
}
