/*
 * Generates gpstrack.nc with ncgen, serves it with EsseDataService.Server, and points the
 * DataEngine Settings at it while the GpsService fixture lives; Dispose restores the former
 * values. Each test builds a MainApplication with GPSPathPlugin loaded. It drives GPSPathForm
 * through private event fields, buttons and its drag-drop handler, and reads pins and hover text
 * from private fields. A timer records and closes message boxes so their texts can be compared.
 * Pump processes window events until a condition holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VisualEsse;
using VisualEsse.Data;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using VisualEsse.UI;
using WorldWind;
using Xunit;

namespace Tests.GPS
{
    /// <summary>
    /// The data service stand-in on a free loopback port, serving gpstrack.nc made by ncgen: surface
    /// air on a 2.5 degree global grid, 2005-03-01 every 6 hours, air = 100 * time index +
    /// 10 * (lon index % 2) + lat index % 2. The 008 settings point at it.
    /// </summary>
    public class GpsService : IDisposable
    {
        public readonly string Home = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "VisualEsse");
        readonly EsseDataService.Server server;
        readonly object settings;
        readonly object[] saved;

        public GpsService()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Since 144 is even, k % 2 is the lon index % 2, and k / 144 % 73 % 2 is the lat index
            // % 2. So air alternates 0/10 along longitude and 0/1 along latitude, plus 100 per 6
            // hours.
            File.WriteAllText(Path.Combine(dir, "t.cdl"), "netcdf t { dimensions: time = 4; lat = 73; lon = 144;\nvariables: double time(time); time:units = \"hours since 2005-03-01 00:00:00\";\n"
                + "float lat(lat); lat:units = \"degrees_north\"; float lon(lon); lon:units = \"degrees_east\";\nfloat air(time, lat, lon); air:units = \"K\"; air:long_name = \"Air temperature\";\n"
                + "data: time = 0, 6, 12, 18;\nlat = " + string.Join(",", Enumerable.Range(0, 73).Select(j => -90 + 2.5 * j)) + ";\nlon = " + string.Join(",", Enumerable.Range(0, 144).Select(i => -180 + 2.5 * i))
                + ";\nair = " + string.Join(",", Enumerable.Range(0, 4 * 73 * 144).Select(k => 100 * (k / (73 * 144)) + 10 * (k % 2) + k / 144 % 73 % 2)) + ";\n}\n");
            Process ncgen = Process.Start(new ProcessStartInfo("ncgen", "-o gpstrack.nc t.cdl") { WorkingDirectory = dir, UseShellExecute = false });
            ncgen.WaitForExit();
            int port = DMSP.DMSPTests.FreePort();
            server = new EsseDataService.Server(Path.Combine(dir, "gpstrack.nc"));
            server.Start(port);
            settings = typeof(DataProvider).Assembly.GetType("VisualEsse.DataEngine.Properties.Settings").GetProperty("Default").GetValue(null);
            // saved keeps the former URL and source in that order; Dispose puts them back by
            // index.
            saved = new[] { Setting("DataServiceUrl", "http://127.0.0.1:" + port + "/ogsadai/EsseService"), Setting("DataSource", "gpstrack") };
        }

        /// <summary>Sets a 008 setting and returns its former value.</summary>
        object Setting(string name, object value)
        {
            PropertyInfo p = settings.GetType().GetProperty(name);
            object old = p.GetValue(settings);
            p.SetValue(settings, value);
            return old;
        }

        public void Dispose()
        {
            server.Stop();
            Setting("DataServiceUrl", saved[0]);
            Setting("DataSource", saved[1]);
        }
    }

    public class GPSTests : IClassFixture<GpsService>, IDisposable
    {
        /// <summary>
        /// Both points fall between the 6-hourly steps, so their values are interpolated in time as
        /// well as in space.
        /// </summary>
        const string Track = "Index,Date,Time,Latitude,Longitude\n1,2005-03-01,03:00:00,41.0,11.0\n2,2005-03-01,09:00:00,-31.0,-71.0\n";
        readonly GpsService svc;
        readonly List<string> messages = new List<string>();
        MainApplication host;
        System.Windows.Forms.Timer closer;
        GPSPathForm form;
        GPSLayer layer;

        public GPSTests(GpsService svc)
        {
            this.svc = svc;
        }

        /// <summary>air by the fixture's formula, blended bilinearly in the 2.5 degree cell and linearly in time.</summary>
        static double Expected(double lat, double lon, double hours)
        {
            // For (41, 11) at 3 h: x = 76.4 and y = 52.4, both floors even, giving 50 + 4 + 0.4 =
            // 54.4. For (-31, -71) at 9 h the floors 43 and 23 are odd, giving 150 + 10 * 0.4 +
            // 0.4 = 154.4.
            double x = (lon + 180) / 2.5, y = (lat + 90) / 2.5, fx = x - Math.Floor(x), fy = y - Math.Floor(y);
            return 100 * hours / 6 + 10 * (Math.Floor(x) % 2 == 0 ? fx : 1 - fx) + (Math.Floor(y) % 2 == 0 ? fy : 1 - fy);
        }

        /// <summary>The host stand-in with the plug-in loaded; message boxes are noted and closed.</summary>
        void Start()
        {
            host = new MainApplication();
            GPSPathPlugin plugin = new GPSPathPlugin();
            host.LoadPlugin(plugin, svc.Home);
            form = (GPSPathForm)plugin.MainControl;
            layer = (GPSLayer)typeof(GPSPathPlugin).GetField("layer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
            // Waits on WorldWind's private isInitialized flag of the layer before any test drives
            // the form.
            Pump(() => (bool)typeof(WorldWind.Renderable.RenderableObject).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(layer));
            // Every 50 ms, any open form whose type name contains MessageBox has its private
            // msgbox_text noted and is closed, so a modal box cannot stall a test.
            closer = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
            closer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToArray())
                {
                    messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.Close();
                }
            };
        }

        void Pump(Func<bool> until)
        {
            // At most 400 rounds of DoEvents plus a 25 ms sleep, then the condition is asserted,
            // so a timeout fails the test.
            for (int i = 0; i < 400 && !until(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(25);
            }
            Assert.True(until());
        }

        public void Dispose()
        {
            // host is null when Start never ran, and then there is nothing to close.
            if (host == null)
                return;
            // The host is closed only after every pin has reached Initialized or Updated.
            Pump(() => Pins().All(p => p.State == ObjectState.Initialized || p.State == ObjectState.Updated));
            closer.Dispose();
            host.Close();
            host.Dispose();
        }

        GPSPushPin[] Pins()
        {
            return ((IEnumerable<PushPin>)typeof(PushPinLayer).GetField("pushPins", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(layer)).Cast<GPSPushPin>().ToArray();
        }

        /// <summary>
        /// Reads the form's event field by name and invokes its delegate with the form as sender,
        /// as if the form had raised the event.
        /// </summary>
        void Raise(string name, object e)
        {
            ((Delegate)typeof(GPSPathForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).DynamicInvoke(form, e);
        }

        string TrackFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        static string Hover(GPSPushPin pin)
        {
            return (string)typeof(PushPin).GetField("text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pin);
        }

        [Fact]
        public void TrackLoadedFromAFileShowsEachPointsValueOfTheChosenParameter()
        {
            Start();
            Raise("LoadFromFileDelegate", new GPSPathForm.LoadFromFileEventArgs(TrackFile(Track)));
            // A file load reports plain "Done."; the paste and drop paths below report point
            // counts.
            Assert.Equal(new[] { "Done." }, messages);
            GPSPushPin[] pins = Pins();
            Assert.Equal(2, pins.Length);
            Pump(() => pins.All(p => p.State == ObjectState.Initialized));
            // Compared to three decimals: 54.4 for the first point and 154.4 for the second.
            Assert.Equal(Expected(41, 11, 3), pins[0][0], 3);
            Assert.Equal(Expected(-31, -71, 9), pins[1][0], 3);
            // The hover names air by its long_name and units and shows the value with two
            // decimals.
            Assert.Contains("Air temperature: " + Expected(-31, -71, 9).ToString("F2") + " K", Hover(pins[1]));
        }

        [Fact]
        public void PastedOrDroppedTableReplacesTheTrack()
        {
            Start();
            Clipboard.SetText(Track.Replace(',', '\t'));
            ((Button)form.Controls.Find("PasteData", true)[0]).PerformClick();
            Assert.Equal(2, Pins().Length);
            // The drop handler is invoked directly with a text DataObject whose columns are in
            // another order and whose Name is empty; its one point replaces the two pasted ones.
            typeof(GPSPathForm).GetMethod("DropHere_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form,
                new DragEventArgs(new DataObject(DataFormats.Text, "Name,Latitude,Longitude,Time,Date\n,-5,20,06:30,2005-03-01\n"), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None) });
            // The hover text already shows the coordinates before the value is fetched.
            Assert.StartsWith("Lat: -5.00\nLon: 20.00", Hover(Pins().Single()));
            Pump(() => Pins().Single().State == ObjectState.Initialized);
            // The knot (-5, 20) leaves both spatial fractions at zero, so only time counts: 100 *
            // 6.5 / 6 ≈ 108.333.
            Assert.Equal(Expected(-5, 20, 6.5), Pins().Single()[0], 3);
            Assert.Equal(new[] { "Done. 2 points added", "Done. 1 points added" }, messages);
        }

        [Fact]
        public void CopyPutsTheValuesTableOnTheClipboard()
        {
            Start();
            Raise("LoadFromFileDelegate", new GPSPathForm.LoadFromFileEventArgs(TrackFile(Track)));
            Pump(() => Pins().All(p => p.State == ObjectState.Initialized));
            ((Button)form.Controls.Find("CopyData", true)[0]).PerformClick();
            Assert.Equal("Data is in the clipboard.", messages.Last());
            // Row 0 is the header and each later row one point, so rows[2] is the second point's
            // value.
            string[] rows = Clipboard.GetText().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Air temperature (K)", rows[0]);
            Assert.Equal(Expected(-31, -71, 9), double.Parse(rows[2], CultureInfo.InvariantCulture), 3);
        }

        [Fact]
        public void FileWithoutTheHeaderEndsInAMessage()
        {
            Start();
            // The line has no header row, so no Latitude column is found and no pin is added.
            Raise("LoadFromFileDelegate", new GPSPathForm.LoadFromFileEventArgs(TrackFile("41.0,11.0,03:00,2005-03-01\n")));
            Assert.Equal(new[] { "Unable to locate Latitude field" }, messages);
            Assert.Empty(Pins());
        }
    }
}
