/*
 * Drives the DMSP plug-in end to end through its host window. WriteSwath builds DAP2 data files in
 * temp folders, and a settings helper points the plug-in at those folders or at a catalog URL. The
 * Host class loads the plug-in and reaches its layer, widgets and current image by reflection.
 * Dialog buttons are pressed through Click, which wraps the press in Answering so that any modal
 * box is closed and its caption returned for the assertion. Online tests start an Opendap.Server
 * on a port from FreePort and stop it in finally, while the last tests read a swath file directly
 * through DMSPImage and DMSPDataProvider.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using VisualEsse;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using VisualEsse.Plugins;
using VisualEsse.UI;
using WorldWind;
using ListBox = System.Windows.Forms.ListBox;
using Timer = System.Windows.Forms.Timer;
using Xunit;

namespace Tests.DMSP
{
    /// <summary>
    /// The DMSP plug-in loaded into the host stand-in, with swaths written as DAP2 files and the
    /// OPeNDAP stand-in on a free loopback port.
    /// </summary>
    public class DMSPTests
    {
        /// <summary>
        /// The file name every swath is written under; the label assertion expects the satellite
        /// and start time parsed from it.
        /// </summary>
        const string Name = "F14200602210205.OIS";
        /// <summary>
        /// Samples per scan line in both byte arrays, so the last sample index is 1464.
        /// </summary>
        const int Samples = 1465;

        /// <summary>
        /// A northbound swath over 30E from 10N, 0.05 degree a line; visible = line + sample, thermal
        /// its inverse, both mod 256.
        /// </summary>
        internal static string WriteSwath(string path, int lines, byte offset = 0, int truncate = 0)
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            // The DDS text declares two scan-by-sample byte arrays and five per-line Float32
            // vectors, then the dataset name, and the binary part follows the Data: line.
            StringBuilder dds = new StringBuilder("Dataset {\n");
            foreach (string v in new[] { "visible", "thermal" })
                dds.AppendFormat("    Byte {0}[scan = {1}][sample = {2}];\n", v, lines, Samples);
            string[] vectors = { "latitude", "longitude", "altitude", "heading", "scanner_offset" };
            foreach (string v in vectors)
                dds.AppendFormat("    Float32 {0}[scan = {1}];\n", v, lines);
            w.Write(Encoding.ASCII.GetBytes(dds + "} " + Name + ";\nData:\n"));
            for (int k = 0; k < 2; k++)
            {
                Int(w, lines * Samples);
                Int(w, lines * Samples);
                for (int i = 0; i < lines; i++)
                    for (int j = 0; j < Samples; j++)
                        w.Write((byte)(k == 0 ? i + j + offset : 255 - i - j));
                // Byte arrays are padded to a four-byte boundary: 10 lines give 14650 bytes, 14650
                // % 4 = 2, so 2 zero bytes are added, while 400 lines give 586000 bytes and no
                // padding.
                w.Write(new byte[(4 - lines * Samples % 4) % 4]);
            }
            foreach (string v in vectors)
            {
                Int(w, lines);
                Int(w, lines);
                for (int i = 0; i < lines; i++)
                {
                    float f = v == "latitude" ? 10 + 0.05f * i : v == "longitude" ? 30 : v == "altitude" ? 850 : 0;
                    byte[] b = BitConverter.GetBytes(f);
                    // BitConverter gives host byte order, and reversing yields the big-endian
                    // floats XDR expects on a little-endian host.
                    Array.Reverse(b);
                    w.Write(b);
                }
            }
            byte[] all = m.ToArray();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // truncate drops that many bytes from the end to produce a cut-off file. The folder is
            // created first so a nested path works.
            File.WriteAllBytes(path, all.Take(all.Length - truncate).ToArray());
            return path;
        }

        /// <summary>
        /// Writes a 32-bit count in big-endian order, the form DAP2 uses for array lengths.
        /// </summary>
        static void Int(BinaryWriter w, int n)
        {
            byte[] b = BitConverter.GetBytes(n);
            Array.Reverse(b);
            w.Write(b);
        }

        static string TempDir()
        {
            // A fresh folder per call keeps tests from seeing each other's files.
            string dir = Path.Combine(Path.GetTempPath(), "dmsp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A loopback port where nothing listens yet.</summary>
        internal static int FreePort()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped at once so the
            // server under test can bind it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static void Set(string setting, params string[] values)
        {
            // The plug-in's settings object is reached by reflection from its assembly and the
            // value stored as a StringCollection; calling with no values stores an empty
            // collection, which the online test uses to clear the catalog list.
            ApplicationSettingsBase s = (ApplicationSettingsBase)typeof(DMSPPlugin).Assembly
                .GetType("VisualEsse.DMSP.Properties.Settings").GetProperty("Default").GetValue(null, null);
            StringCollection c = new StringCollection();
            c.AddRange(values);
            s[setting] = c;
        }

        static object Field(object o, string name)
        {
            // Reads a non-public instance field by name; GetField returns null for an unknown
            // name, so GetValue then throws.
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Runs an action and closes, recording their captions, the message boxes it shows.</summary>
        static List<string> Answering(Action action)
        {
            List<string> captions = new List<string>();
            // A WinForms timer ticks on the UI thread and keeps ticking while a modal dialog runs
            // its own message loop, so it can close boxes the action opens and let the action
            // return.
            Timer t = new Timer();
            t.Interval = 50;
            t.Tick += delegate
            {
                // Each tick closes every modal form open at that moment and records its caption in
                // order. A form shown after the action ends stays open, because the timer is
                // disposed by then.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                {
                    captions.Add(f.Text);
                    f.Close();
                }
            };
            t.Start();
            try { action(); }
            finally { t.Dispose(); }
            return captions;
        }

        /// <summary>The host window with the plug-in loaded, and its layer.</summary>
        class Host : IDisposable
        {
            public MainApplication App = new MainApplication();
            public DMSPPlugin Plugin = new DMSPPlugin();
            public DMSPImageLayer Layer;

            public Host()
            {
                // Loading runs inside Answering, so any box shown while the plug-in loads is
                // closed instead of blocking the test.
                Answering(() => App.LoadPlugin(Plugin, PluginExtensions.HomeDirectory));
                App.Show();
                // The layer is taken from PluginBase's private static ownLayers list, and Single
                // throws unless exactly one DMSPImageLayer is registered.
                Layer = ((IEnumerable<WorldWind.Renderable.RenderableObject>)typeof(PluginBase).GetField("ownLayers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).OfType<DMSPImageLayer>().Single();
            }

            public RenderableGeoImage Image
            {
                // The layer's private image field, which stays null while no image has been
                // opened, as the broken-image test checks.
                get { return (RenderableGeoImage)Field(Layer, "image"); }
            }

            public void Press(string text)
            {
                // Single throws when no button, or more than one, carries the text; the press is a
                // left mouse-down two pixels inside the button's top-left corner.
                TextButton b = Buttons().Single(x => x.Text == text);
                b.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, b.AbsoluteLocation.X + 2, b.AbsoluteLocation.Y + 2, 0));
            }

            public IEnumerable<TextButton> Buttons()
            {
                WorldWind.Widgets.IWidgetCollection c = Plugin.DMSPControl.ChildWidgets;
                // Only TextButton children of the DMSP control count, so the label at child 0,
                // read by the open test, is skipped.
                return Enumerable.Range(0, c.Count).Select(i => c[i]).OfType<TextButton>();
            }

            /// <summary>"Open DMSP image" from the layer's menu; the dialog on the given tab.</summary>
            public OpenDMSPImageDialog Dialog(bool online)
            {
                // The dialog is reached as a user would, through the layer's context menu. It must
                // stay open non-modally after the click, since OpenForms is searched for exactly
                // one instance.
                ContextMenu menu = new ContextMenu();
                Layer.BuildContextMenu(menu);
                menu.MenuItems.Cast<MenuItem>().First(i => i.Text == "Open DMSP image").PerformClick();
                OpenDMSPImageDialog d = Application.OpenForms.OfType<OpenDMSPImageDialog>().Single();
                if (online) d.ShowOnlineTab(); else d.ShowLocalTab();
                return d;
            }

            public void Dispose()
            {
                // Other forms, such as the dialog or the request form, are closed before the main
                // window so none outlives the test.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != App).ToArray())
                    f.Close();
                App.Close();
                App.Dispose();
            }
        }

        static TabPage Tab(OpenDMSPImageDialog d)
        {
            // Takes the dialog's first control as its TabControl; the selected tab decides which
            // list and buttons the helpers below use.
            return ((TabControl)d.Controls[0]).SelectedTab;
        }

        static ListBox List(OpenDMSPImageDialog d)
        {
            return Tab(d).Controls.OfType<ListBox>().Single();
        }

        static List<string> Click(OpenDMSPImageDialog d, string button, string item)
        {
            ListBox list = List(d);
            // Selects the first item whose Name starts with the given text; with no match
            // FindIndex gives -1, which leaves nothing selected.
            list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(i => ((VisualEsse.OrbitalCatalog.DMSPImageDescription)i).Name.StartsWith(item));
            // The button is pressed inside Answering, so the result lists the captions of the
            // boxes the press raised, and is empty when there were none.
            return Answering(() => Tab(d).Controls.OfType<Button>().Single(b => b.Text == button).PerformClick());
        }

        /// <summary>The times a grid source would have data for.</summary>
        class Times : ITimeContext
        {
            /// <summary>
            /// Adding this context to the time control gives it a range and a step, and with that
            /// in place, opening an image asks to change the current time.
            /// </summary>
            public DateTime TimeMin { get { return new DateTime(2006, 1, 1); } }
            public DateTime TimeMax { get { return new DateTime(2007, 1, 1); } }
            public TimeSpan TimeStep { get { return TimeSpan.FromHours(6); } }
        }

        [Fact]
        public void OpenLocalPreviewsThenDrapesTheVisibleImageAndProposesItsTime()
        {
            string dir = TempDir();
            WriteSwath(Path.Combine(dir, Name + ".dods"), 400);
            // A second swath of only 10 lines under another satellite's name; the next assertion
            // expects only the 400-line file to be listed.
            WriteSwath(Path.Combine(dir, "F13200602210205.OIS.dods"), 10);
            Set("LocalDMSPFolders", dir);
            using (Host h = new Host())
            {
                OpenDMSPImageDialog d = h.Dialog(false);
                Assert.Equal(new[] { Name + ".dods" }, List(d).Items.Cast<VisualEsse.OrbitalCatalog.DMSPImageDescription>().Select(i => i.Name));
                // Preview raises no box and installs a DMSPPreviewGeoMappedImage, whose height is
                // expected to be 40 for the 400 lines.
                Assert.Empty(Click(d, "Preview", Name));
                Assert.IsType<DMSPPreviewGeoMappedImage>(h.Image);
                Assert.Equal(40, h.Image.Height);
                Times times = new Times();
                h.Plugin.ControlPanel.ShowTimeControl().AddTimeContext(times);
                // With a time context present, Open asks once about changing the current time, and
                // the context is removed again right after.
                List<string> asked = Click(d, "Open", Name);
                h.Plugin.ControlPanel.ShowTimeControl().RemoveTimeContext(times);
                Assert.Equal(new[] { "Current time changing because of DMSP Image" }, asked);
                Assert.Equal(new DateTime(2006, 2, 21, 2, 5, 0) + ", F14", ((VisualEsse.UI.Label)h.Plugin.DMSPControl.ChildWidgets[0]).Text);
                RenderableGeoImage image = h.Image;
                Assert.IsType<LocalDMSPGeoMappedImage>(image);
                Assert.Equal(new byte[,] { { 0, 184 }, { 143, 71 } }, image.GetImagery(new double2(0, 0), new double2(1, 1), 2, 2));
                // The middle of three points across the swath at y = 1 is the nadir of the last
                // line, expected near 10 + 0.05 x 399 = 29.95 N and 30 E.
                GeoPoint nadir = image.GetMapping(new double2(0, 1), new double2(1, 1), 3, 2)[0, 1];
                Assert.InRange(nadir.Latitude, 29.9, 30);
                Assert.InRange(nadir.Longitude, 29.9, 30.1);
            }
        }

        [Fact]
        public void InfraredAndTransparencySwitchesRecreateTheImage()
        {
            string dir = TempDir();
            WriteSwath(Path.Combine(dir, Name + ".dods"), 400);
            Set("LocalDMSPFolders", dir);
            using (Host h = new Host())
            {
                Click(h.Dialog(false), "Open", Name);
                // Switching to infrared makes the image read thermal values: 255 - 0 - 0 = 255 at
                // the first corner.
                Answering(() => h.Press("Show Infrared Data"));
                Assert.Equal(ImageType.Thermal, h.Plugin.DMSPControl.ImageType);
                Assert.Equal(255, h.Image.GetImagery(new double2(0, 0), new double2(1, 1), 2, 2)[0, 0]);
                bool transparent = h.Image.Transparent;
                ContextMenu menu = new ContextMenu();
                h.Layer.BuildContextMenu(menu);
                // Transparency is toggled from the layer menu, and the next assertions show the
                // toggle survives rebuilding the image for visible data.
                Answering(() => menu.MenuItems.Cast<MenuItem>().First(i => i.Text == "Switch transparency").PerformClick());
                Assert.Equal(!transparent, h.Image.Transparent);
                Answering(() => h.Press("Show Visible Data"));
                Assert.Equal(!transparent, h.Image.Transparent);
                Assert.Equal(0, h.Image.GetImagery(new double2(0, 0), new double2(1, 1), 2, 2)[0, 0]);
            }
        }

        [Fact]
        public void OnlineImageComesAsHyperslabsAndAgainFromTheCache()
        {
            string dir = TempDir();
            // The server serves this folder's files under thredds paths, and only 30 lines are
            // written.
            WriteSwath(Path.Combine(dir, Name + ".dods"), 30);
            int port = FreePort();
            Opendap.Server server = new Opendap.Server(dir);
            server.Start(port);
            // Points the catalog setting at the local server; finally resets it to an empty list.
            Set("DMSPCatalogs", "http://127.0.0.1:" + port + "/thredds/catalog.xml");
            try
            {
                using (Host h = new Host())
                {
                    OpenDMSPImageDialog d = h.Dialog(true);
                    Click(d, "Open", Name);
                    Assert.Equal("http://127.0.0.1:" + port + "/thredds/dodsC/" + Name, d.URL);
                    Assert.IsType<DMSPGeoMappedImage>(h.Image);
                    double2 lb = new double2(0.5, 0), rt = new double2(1, 1);
                    h.Image.GetMapping(lb, rt, 2, 2);   // a tile's bounding box comes first
                    byte[,] tile = h.Image.GetImagery(lb, rt, 16, 16);
                    Assert.Equal(new[] { 15, 16 }, new[] { tile.GetLength(0), tile.GetLength(1) });
                    Assert.Equal(new byte[] { 220, 14 }, new[] { tile[0, 0], tile[1, 1] });
                    // The file is rewritten with every visible value raised by 100, and the image
                    // is opened again.
                    WriteSwath(Path.Combine(dir, Name + ".dods"), 30, 100);
                    Click(d, "Open", Name);
                    h.Image.GetMapping(lb, rt, 2, 2);
                    Assert.Equal(tile, h.Image.GetImagery(lb, rt, 16, 16));
                    Assert.Equal(100, h.Image.GetImagery(new double2(0, 0), new double2(0.5, 1), 16, 16)[0, 0]);
                }
            }
            finally
            {
                server.Stop();
                Set("DMSPCatalogs");
            }
        }

        [Fact]
        public void CatalogKeepsAnHttpsServiceBase()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/";
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // The listener answers a single request with a catalog whose OPeNDAP service base uses
            // https on another host.
            Task.Run(() =>
            {
                HttpListenerContext c = server.GetContext();
                byte[] b = Encoding.UTF8.GetBytes("<catalog><service name=\"dods\" serviceType=\"OPENDAP\" base=\"https://dods.example/thredds/dodsC/\"/>"
                    + "<dataset name=\"DMSP\"><dataset name=\"" + Name + "\" urlPath=\"" + Name + "\"/></dataset></catalog>");
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            });
            try
            {
                IList<VisualEsse.OrbitalCatalog.IGeoMappedImageDescription> list = new VisualEsse.OrbitalCatalog.DMSPThreddsXmlCatalog(url + "thredds/catalog.xml").GetCompleteList();
                // The dataset URI joins the service base and the urlPath, keeping the https scheme
                // rather than the catalog's own http address.
                Assert.Equal("https://dods.example/thredds/dodsC/" + Name, ((VisualEsse.OrbitalCatalog.DMSPImageDescription)list.Single()).URI);
            }
            finally
            {
                server.Close();
            }
        }

        [Fact]
        public void RequestWaitsUntilTheUrlAnswersAndCanBeCancelled()
        {
            // The folder starts empty, so the requested URL has nothing to answer until a swath is
            // written.
            string dir = TempDir();
            int port = FreePort();
            Opendap.Server server = new Opendap.Server(dir);
            server.Start(port);
            try
            {
                using (Host h = new Host())
                {
                    h.Press("Request data...");
                    DMSPRequestForm f = Application.OpenForms.OfType<DMSPRequestForm>().Single();
                    string url = "http://127.0.0.1:" + port + "/thredds/dodsC/" + Name + ".dds";
                    f.Controls.OfType<TextBox>().Single().Text = url;
                    f.Controls.OfType<Button>().Single().PerformClick();
                    Assert.Equal("Waiting for the DMSP data from " + url + "...", Field(h.Layer, "message"));
                    // The private TryDMSPRequest is invoked directly with two null arguments.
                    // After the first poll, with no file on the server, the message carries an
                    // elapsed time of ten seconds.
                    MethodInfo poll = typeof(DMSPImageLayer).GetMethod("TryDMSPRequest", BindingFlags.NonPublic | BindingFlags.Instance);
                    poll.Invoke(h.Layer, new object[] { null, null });
                    Assert.Contains("Elapsed time: 00:00:10", (string)Field(h.Layer, "message"));
                    // Writing a two-line swath makes the URL answer, so the next poll reports the
                    // data as available.
                    WriteSwath(Path.Combine(dir, Name + ".dods"), 2);
                    poll.Invoke(h.Layer, new object[] { null, null });
                    Assert.Equal("Requested DMSP data is available.", Field(h.Layer, "message"));
                    // Cancelling clears the message and leaves exactly one Request data... button.
                    h.Press("Cancel waiting");
                    Assert.Null(Field(h.Layer, "message"));
                    Assert.Single(h.Buttons(), b => b.Text == "Request data...");
                }
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void BrokenImageEndsInAMessage()
        {
            string dir = TempDir();
            // The last 100 bytes are cut off, so the file ends inside the final float vector.
            WriteSwath(Path.Combine(dir, Name + ".dods"), 400, 0, 100);
            Set("LocalDMSPFolders", dir);
            using (Host h = new Host())
            {
                OpenDMSPImageDialog d = h.Dialog(false);
                // Opening the broken file shows one box captioned Open DMSP Image and installs no
                // image, and Preview fails with a box of its own caption.
                Assert.Equal(new[] { "Open DMSP Image" }, Click(d, "Open", Name));
                Assert.Null(h.Image);
                Assert.Equal(new[] { "Preview" }, Click(d, "Preview", Name));
                // A listed file deleted before opening also ends in the same box.
                File.Delete(Path.Combine(dir, Name + ".dods"));
                Assert.Equal(new[] { "Open DMSP Image" }, Click(d, "Open", Name));
            }
        }

        [Theory]
        [InlineData("F16-not-a-date.dods", "", "0001-01-01T00:00")]
        public void NameGivesSatelliteAndStartTime(string name, string satellite, string start)
        {
            // A name without a parsable date gives an empty satellite and DateTime.MinValue as
            // start.
            VisualEsse.OrbitalCatalog.DMSPImageDescription d = new VisualEsse.OrbitalCatalog.DMSPImageDescription(name);
            Assert.Equal(satellite, d.Satellite);
            Assert.Equal(DateTime.Parse(start), d.StartDate);
        }

        [Fact]
        public void HyperslabStepsFromAFileAreThoseOfDap()
        {
            DMSPImage image = new DMSPImage(WriteSwath(Path.Combine(TempDir(), Name + ".dods"), 10));
            Assert.Equal(new[] { 10, Samples }, new[] { image.OrbitalPointsCount, image.ScanPointCount });
            Assert.Equal(new byte[,] { { 2, 190, 122 }, { 5, 193, 125 }, { 8, 196, 128 } }, image.GetVisibleImageVar(2, 9, 3, 0, 1464, 700));
            Assert.Equal(new byte[,] { { 253 } }, image.GetThermalImageVar(1, 1, 1, 1, 1, 1));
            Assert.Equal(3, image.GetSatelliteAltitudes(0, 9, 4).Length);
            float[] lat, lon;
            image.GetSatelliteCoords(1, 9, 4, out lat, out lon);
            Assert.Equal(new[] { 10.05, 10.25, 10.45 }, lat.Select(x => Math.Round(x, 4)));
        }

        [Fact]
        public void DeepZoomTilesHaveAStrideOfOne()
        {
            string file = WriteSwath(Path.Combine(TempDir(), Name + ".dods"), 30);
            // The provider reads the file and keeps its cache in a second temp folder.
            using (DMSPDataProvider p = new DMSPDataProvider(file, TempDir(), ImageType.Visible))
            {
                // A window of the first tenth of the samples and half of the lines, asked for at
                // 256x256, comes back at full resolution: 15 of the 30 lines and 147 samples.
                byte[,] tile = p.GetGeoMappedImage().GetImagery(new double2(0, 0), new double2(0.1, 0.5), 256, 256);
                Assert.Equal(new[] { 15, 147 }, new[] { tile.GetLength(0), tile.GetLength(1) });
                // Neighbours differ by one in both directions, so no line or sample is skipped.
                Assert.Equal(new byte[] { 0, 1, 1 }, new[] { tile[0, 0], tile[0, 1], tile[1, 0] });
            }
        }
    }
}
