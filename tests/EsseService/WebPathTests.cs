/*
 * Runs the Grids plug-in and the web data provider against EsseDataService.Server instances
 * serving ServiceFixture's file, then gives EsseResponseDataProvider a hand-built response file.
 * The Session tests point the provider at the service, either through the Settings or through the
 * add-parameter form. They select uwnd at 850 hPa with WatchUwnd and wait until the watcher's text
 * matches the fixture formula. Cache use is checked by stopping the service, or switching to a
 * dead URL, after a first fetch.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Tests.Grids;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using VisualEsse.Grids.UI;
using VisualEsse.Plugins;
using VisualEsse.UI;
using Xunit;

namespace Tests.EsseService
{
    /// <summary>
    /// The Grids plug-in's web path against the data service stand-in serving ServiceFixture's file,
    /// then the rules of the service's responses.
    /// </summary>
    [Collection("host")]
    public class WebPathTests : IClassFixture<ServiceFixture>
    {
        readonly ServiceFixture svc;

        public WebPathTests(ServiceFixture svc)
        {
            this.svc = svc;
        }

        /// <summary>A loopback URL on a port where nothing listens yet.</summary>
        static string FreeUrl()
        {
            // Nothing listens on this port unless a test starts a server on it, so a provider
            // pointed here gets a refused connection.
            return "http://127.0.0.1:" + DMSP.DMSPTests.FreePort() + "/ogsadai/EsseService";
        }

        /// <summary>
        /// Shows uwnd at 850 hPa in the layer, looks at (0, 0) and turns the value watcher on.
        /// </summary>
        static ParameterWatcher WatchUwnd(Session s, SurfaceDrawings layer)
        {
            GridParameterControlTab tab = Session.Get<GridParameterControlTab>(layer, "controlTab");
            Session.Get<MultiStepSelector>(tab.DataSourceControl, "parameterSelector").SelectedItem =
                Session.Get<DataProvider>(layer, "dataProvider").MetadataProvider.GetDescription("uwnd", "pressure_level", 850);
            // Point (0, 0) is lon index 72 and lat index 36 of the fixture grid, the knot every
            // expected watcher value below is computed at.
            s.Look(0, 0);
            tab.ParameterWatcher.IsOn = true;
            return tab.ParameterWatcher;
        }

        /// <summary>
        /// The folder is deleted with its contents but not recreated, so files found there later
        /// were written by the provider.
        /// </summary>
        static string EmptyCache()
        {
            string cache = Path.Combine(Session.Home, "Cache");
            if (Directory.Exists(cache))
                Directory.Delete(cache, true);
            return cache;
        }

        [Fact]
        public void HostWithoutArgumentsShowsTheServicesFieldsAndMovesWithWorldTime()
        {
            // This server is separate from the fixture's because it is stopped mid-test; the
            // fixture's server keeps serving the other tests.
            EsseDataService.Server server = new EsseDataService.Server(Path.Combine(svc.Dir, svc.Source + ".nc"));
            string url = FreeUrl();
            server.Start(new Uri(url).Port);
            // The settings that the host example's config file sets.
            Type settings = typeof(DataProvider).Assembly.GetType("VisualEsse.DataEngine.Properties.Settings");
            object values = settings.GetProperty("Default").GetValue(null, null);
            settings.GetProperty("DataServiceUrl").SetValue(values, url, null);
            settings.GetProperty("DataSource").SetValue(values, svc.Source, null);
            string cache = EmptyCache();
            try
            {
                using (Session s = new Session())
                {
                    SurfaceDrawings layer = s.Layers.Single();
                    IComplexSelector choice = Session.Get<MultiStepSelector>(Session.Get<GridParameterControlTab>(layer, "controlTab").DataSourceControl, "parameterSelector").Source;
                    // The expected texts are the file's vwnd name, the composite's display name,
                    // and uwnd's long_name.
                    Assert.Equal(new[] { "vwnd", "Wind", "Zonal wind" }, choice.ValuesAtLevel(0, new object[choice.Levels]).Cast<object>().Select(o => o.ToString()));
                    ParameterWatcher watcher = WatchUwnd(s, layer);
                    // Before any world time is set, the expected value is at time index 3: U(3,
                    // 72, 36, 850) = 372036, shown as "372036.00".
                    Assert.True(s.RunUntil(() => ServiceFixture.U(3, 72, 36, 850).ToString("F2").Equals(watcher.Value)));
                    Assert.NotEmpty(Directory.GetFiles(cache));

                    // The day is in the cache now: another time of it needs no service.
                    server.Stop();
                    // Cleared so the finally block does not stop the same server a second time.
                    server = null;
                    // 06:00 is time index 1, so the value is U(1, 72, 36, 850) = 172036, which can
                    // now come only from the cache.
                    s.Plugin.TimeControl.WorldTime.Time = new DateTime(2005, 3, 1, 6, 0, 0);
                    Assert.True(s.RunUntil(() => ServiceFixture.U(1, 72, 36, 850).ToString("F2").Equals(watcher.Value)));
                }
            }
            finally
            {
                if (server != null)
                    server.Stop();
                // Runs whether or not the asserts pass, removing the metadata file kept in
                // Session.Home for this source.
                File.Delete(Path.Combine(Session.Home, "metadata-" + svc.Source + ".xml"));
            }
        }

        [Fact]
        public void AddParameterFromAServiceAddsALayerFedByIt()
        {
            EmptyCache();
            using (Session s = new Session(Session.WriteResponse()))
            {
                // Called with null sender and arguments; the form is then taken from the plug-in's
                // addParameterForm field.
                Session.Call(s.Plugin, "OnAddLayer", null, null);
                AddParameterForm form = Session.Get<AddParameterForm>(s.Plugin, "addParameterForm");
                Session.Get<RadioButton>(form, "webRadio").PerformClick();
                Session.Get<TextBox>(form, "urlBox").Text = svc.Url;
                Session.Get<TextBox>(form, "resourceBox").Text = "EsseCdmResource";
                Session.Get<TextBox>(form, "sourceBox").Text = svc.Source;
                form.AcceptButton.PerformClick();
                SurfaceDrawings added = s.Layers[1];
                Assert.Contains(added, s.WorldLayers);
                ParameterWatcher watcher = WatchUwnd(s, added);
                Assert.True(s.RunUntil(() => ServiceFixture.U(3, 72, 36, 850).ToString("F2").Equals(watcher.Value)));
            }
            File.Delete(Path.Combine(Session.Home, "metadata-" + svc.Source + ".xml"));
        }

        [Fact]
        public void WithTheServiceStoppedTheCacheServesAndAnUncachedFieldEndsInAMessage()
        {
            string home = ServiceFixture.NewDir();
            DateTime noon = new DateTime(2005, 3, 1, 12, 0, 0);
            EsseWebServiceDataProvider online = new EsseWebServiceDataProvider(home, svc.Url, "EsseResource", svc.Source);
            // Fetching noon at 850 hPa while the service runs fills home with the cached day and
            // the source's metadata.
            online.CreateDataSource(online.MetadataProvider.GetDescription("uwnd", "pressure_level", 850), noon).GetData(new GeoRect(-10, 10, -5, 5));
            online.Dispose();

            EsseWebServiceDataProvider p = new EsseWebServiceDataProvider(home, FreeUrl(), "EsseResource", svc.Source);
            // From metadata-<source>.xml, kept by the first provider (home holds no other metadata).
            Assert.Equal(new DateTime(2005, 3, 1, 18, 0, 0), p.TimeMax);
            EsseParameterDescription u = p.MetadataProvider.GetDescription("uwnd", "pressure_level", 850);
            // 06:00 of the cached day needs no service. Lon -5 is index 70 and lat 0 is index 36,
            // so Data[0, 0] = U(1, 70, 36, 850) = 170036.
            GeoUniformScalarField2d f = (GeoUniformScalarField2d)p.CreateDataSource(u, noon.AddHours(-6)).GetData(new GeoRect(-5, 5, 0, 5));
            Assert.Equal(ServiceFixture.U(1, 70, 36, 850), f.Data[0, 0]);
            EsseParameterDescription v = p.MetadataProvider.GetDescription("uwnd", "pressure_level", 500);
            // 500 hPa was never fetched, so this request has to reach the dead URL.
            Exception e = Assert.Throws<Exception>(() => p.CreateDataSource(v, noon).GetData(new GeoRect(-5, 5, 0, 5)));
            Assert.Contains("Connection refused", e.Message);
            p.Dispose();
        }

        [Fact]
        public void MetadataOfAnUnknownSourceEndsInTheErrorStatusAndIsNotKept()
        {
            string home = ServiceFixture.NewDir();
            // ThrowsAny also accepts exceptions derived from ApplicationException.
            Exception e = Assert.ThrowsAny<ApplicationException>(() => new EsseWebServiceDataProvider(home, svc.Url, "EsseResource", "nosuch"));
            Assert.Contains("status is not OK", e.Message);
            Assert.False(File.Exists(Path.Combine(home, "metadata-nosuch.xml")));
        }

        /// <summary>
        /// A grid data result with longitudes given westward is read eastward; one time step is one
        /// array; dimensions that don't match the values are rejected.
        /// </summary>
        [Fact]
        public void GridDocumentIsReadEastwardAndCheckedAgainstItsDimensions()
        {
            Func<int, string> response = count =>
            {
                // Values are grouped by lon in the lon variable's order (20, 10, 0), with lat
                // fastest: 20 and 21 belong to lon 20, and 0 and 1 to lon 0. A count of 5 no
                // longer fills 1 × 3 × 2.
                string doc = "<netcdf><dimension name='time' length='1'/><dimension name='lon' length='3'/><dimension name='lat' length='2'/>"
                    + "<variable name='lat'><values>0,10</values></variable><variable name='lon'><values>20,10,0</values></variable>"
                    + "<variable name='time'><values>0</values></variable><variable name='slp'><values>"
                    + string.Join(",", new[] { 20, 21, 10, 11, 0, 1 }.Take(count)) + "</values></variable></netcdf>";
                MemoryStream ms = new MemoryStream();
                // The GZipStream is disposed before ms.ToArray is read, so the bytes taken below
                // include the end of the gzip data.
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
                    gz.Write(Encoding.UTF8.GetBytes(doc), 0, Encoding.UTF8.GetByteCount(doc));
                string file = Path.GetTempFileName();
                // The first result holds the Regime metadata as CDATA: one surface parameter slp,
                // one time step, and a 10 degree grid from (0, 0) to (10, 20). The second holds
                // the gzipped document as Base64, under the parameter's name.
                File.WriteAllText(file, "<response xmlns='http://ogsadai.org.uk/namespaces/2005/10/types'><request status='COMPLETED'/>"
                    + "<result name='getXmlDataOutput' status='COMPLETED'><![CDATA[<Regime name='r'><VerticalCoord name='surface' display='' localKey='' metadata=''>"
                    + "<Parameter name='slp' display='slp' localKey='slp' units='hPa'/></VerticalCoord><TimeSeries timeStep='21600' dateFrom='2000-01-01T00:00:00UTC' dateTo='2000-01-01T00:00:00UTC'/>"
                    + "<SpatialCoord><Grid><step lat='10' lon='10'/><seed lat='0' lon='0'/><lowerright lat='0' lon='20'/><upperleft lat='10' lon='0'/></Grid></SpatialCoord></Regime>]]></result><result name='slp' status='COMPLETED'>" + Convert.ToBase64String(ms.ToArray()) + "</result></response>");
                return file;
            };
            EsseResponseDataProvider p = new EsseResponseDataProvider(response(6), ServiceFixture.NewDir());
            Assert.Equal(new GeoPoint(0, 0), p.GridMin);
            GeoUniformScalarField2d f = (GeoUniformScalarField2d)p.CreateDataSource(p.MetadataProvider.GetDescription("slp", "surface", 0), new DateTime(2000, 1, 1))
                .GetData(new GeoRect(0, 20, 0, 10));
            // Read eastward, Data[0, *] is lon 0 with 0 and 1, and Data[2, *] is lon 20 with 20
            // and 21, the reverse of the document's lon order.
            Assert.Equal(new double[] { 0, 1, 10, 11, 20, 21 }, new[] { f.Data[0, 0], f.Data[0, 1], f.Data[1, 0], f.Data[1, 1], f.Data[2, 0], f.Data[2, 1] });
            Assert.Equal("dimension lengths do not match data values",
                Assert.Throws<Exception>(() => new EsseResponseDataProvider(response(5), ServiceFixture.NewDir())).Message);
        }
    }
}
