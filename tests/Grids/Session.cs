/*
 * Builds a MainApplication with the given command arguments, loads a GridsPlugin into it and gives
 * tests reflection access to the private state of the host, plug-in and layers. RunUntil drives
 * the host by invoking its RenderFrame method repeatedly, and Settle builds on it to wait until a
 * layer's geometry stops changing. WriteResponse produces the response file each Session is
 * started on, with one gzipped, base64 result per parameter. Look and Zoom move the camera and
 * call its Update, so the next frame sees the new view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using VisualEsse;
using VisualEsse.Plugins;
using WorldWind;
using WorldWind.Camera;

namespace Tests.Grids
{
    /// <summary>
    /// The host stand-in with the Grids plug-in loaded as the example program loads it, on a
    /// saved response written by the test: 10 degree global grid, steps at 0, 6 and 12 h of
    /// 2000-01-01. air = 220 + 10 t everywhere; slp = 1000 + lon / 10 + lat / 5 + t.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public static readonly DateTime Start = new DateTime(2000, 1, 1);
        /// <summary>
        /// Covers private and static members as well as public ones, because the helpers reach
        /// fields the types do not expose.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public readonly MainApplication Host;
        public readonly GridsPlugin Plugin;

        public Session(params string[] args)
        {
            // The arguments are static, so they must be set before the host is built, and each new
            // Session replaces those of the last.
            MainApplication.CmdArgs = args;
            Host = new MainApplication();
            Plugin = new GridsPlugin();
            try
            {
                Host.LoadPlugin(Plugin, Home);
            }
            catch (Exception e)
            {
                // A failed load is kept instead of thrown, so a test can inspect it while the host
                // still runs.
                LoadError = e;
            }
        }

        /// <summary>What the host would report to the user, if the plug-in failed to load.</summary>
        public readonly Exception LoadError;

        public static string Home
        {
            get { return PluginExtensions.HomeDirectory; }
        }

        public List<SurfaceDrawings> Layers
        {
            // Returns the plug-in's live list, so layers added or removed later show up in it.
            get { return Get<List<SurfaceDrawings>>(Plugin, "layers"); }
        }

        public object[] WorldLayers
        {
            // ToArray gives a snapshot of the world's renderable objects at the time of the call.
            get { return (object[])Call(Host.WorldWindow.CurrentWorld.RenderableObjects, "ToArray"); }
        }

        public CameraBase Camera
        {
            get { return Get<DrawArgs>(Host.WorldWindow, "drawArgs").WorldCamera; }
        }

        public void Look(double lat, double lon)
        {
            Set(Camera, "Latitude", Angle.FromDegrees(lat));
            Set(Camera, "Longitude", Angle.FromDegrees(lon));
            // Without Update the camera's new position would not take effect for the next frame.
            Camera.GetType().GetMethod("Update", Any).Invoke(Camera, null);
        }

        /// <summary>
        /// Moves the camera towards the globe: its altitude times k.
        /// </summary>
        public void Zoom(double k)
        {
            // Looked up on CameraBase itself: reflection on a derived runtime type does not return
            // a base class's private fields.
            FieldInfo altitude = typeof(CameraBase).GetField("Altitude", Any);
            // k below 1 moves closer; 0.5 halves the altitude.
            altitude.SetValue(Camera, (double)altitude.GetValue(Camera) * k);
            Camera.GetType().GetMethod("Update", Any).Invoke(Camera, null);
        }

        /// <summary>
        /// Runs frames until the layer's geometry has stayed the same for 10 frames, and returns it.
        /// </summary>
        public object Settle(SurfaceDrawings layer)
        {
            object last = null;
            int same = 0;
            RunUntil(() =>
            {
                object g = Get<object>(layer, "geometry");
                // Counts only frames where the geometry is present, is the same reference as on
                // the last frame and is not being rebuilt; any other frame resets the count.
                same = g != null && g == last && !Get<bool>(layer, "isBuilding") ? same + 1 : 0;
                last = g;
                // Ten frames in a row means at least eleven frames in all; on timeout, whatever
                // was seen last is returned, possibly null.
                return same >= 10;
            });
            return last;
        }

        /// <summary>
        /// Runs frames until the condition holds (false after 20 s).
        /// </summary>
        public bool RunUntil(Func<bool> condition)
        {
            MethodInfo frame = typeof(WorldWindow).GetMethod("RenderFrame", Any);
            // 1000 frames with a 20 ms pause after each give the 20 s limit, plus rendering time.
            for (int i = 0; i < 1000; i++)
            {
                frame.Invoke(Host.WorldWindow, null);
                // The condition is first checked after one frame has been rendered.
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        public static T Get<T>(object o, string field)
        {
            // A missing field makes GetField return null, and the call then fails with
            // NullReferenceException.
            return (T)o.GetType().GetField(field, Any).GetValue(o);
        }

        public static void Set(object o, string property, object value)
        {
            o.GetType().GetProperty(property, Any).SetValue(o, value, null);
        }

        public static object Call(object o, string method, params object[] args)
        {
            // GetMethod throws AmbiguousMatchException if the name has more than one overload.
            return o.GetType().GetMethod(method, Any).Invoke(o, args);
        }

        public void Dispose()
        {
            // The host is closed before it is disposed.
            Host.Close();
            Host.Dispose();
        }

        /// <summary>
        /// Writes the response of the class comment (and other fields by name) to a new file.
        /// </summary>
        public static string WriteResponse(Dictionary<string, Func<double, double, int, double>> extra = null)
        {
            var fields = new Dictionary<string, Func<double, double, int, double>>
            {
                { "air", (lon, lat, t) => 220 + 10 * t },
                { "slp", (lon, lat, t) => 1000 + lon / 10 + lat / 5 + t },
            };
            if (extra != null)
                foreach (var f in extra) fields[f.Key] = f.Value;
            var sb = new StringBuilder("<response xmlns='http://ogsadai.org.uk/namespaces/2005/10/types'><request status='COMPLETED'/>");
            sb.Append("<result name='getXmlDataOutput' status='COMPLETED'><![CDATA[<Regime name='test' display='' href='' version=''>"
                + "<VerticalCoord name='surface' display='Surface' localKey='sfc' metadata=''>");
            foreach (string name in fields.Keys)
                sb.AppendFormat("<Parameter name='{0}' display='{0}' localKey='{0}' units='u{0}'><Visualization><Palette opacity='200'>RedGreenBlue</Palette>"
                    + "<Range min='{1}' max='{2}'/></Visualization></Parameter>", name, name == "air" ? 200 : 990, name == "air" ? 300 : 1030);
            sb.Append("</VerticalCoord><TimeSeries timeStep='21600' dateFrom='2000-01-01T00:00:00UTC' dateTo='2000-01-01T12:00:00UTC'/>"
                + "<SpatialCoord><Grid><step lat='10' lon='10'/><seed lat='-90' lon='-180'/><lowerright lat='-90' lon='180'/>"
                + "<upperleft lat='90' lon='-180'/></Grid></SpatialCoord></Regime>]]></result>");
            // 19 latitudes from -90 to 90 and 36 longitudes from -180 to 170, matching the
            // dimension lengths written below.
            double[] lats = Enumerable.Range(0, 19).Select(j => -90.0 + 10 * j).ToArray();
            double[] lons = Enumerable.Range(0, 36).Select(i => -180.0 + 10 * i).ToArray();
            foreach (var f in fields)
            {
                // Values run longitude outermost, then latitude, then time, giving 36 × 19 × 3 =
                // 2052 values per field; "R" with the invariant culture writes round-trip numbers
                // with a dot as the decimal separator.
                string values = string.Join(",", from lon in lons from lat in lats from t in Enumerable.Range(0, 3)
                                                  select f.Value(lon, lat, t).ToString("R", CultureInfo.InvariantCulture));
                string doc = "<netcdf><dimension name='time' length='3'/><dimension name='lon' length='36'/><dimension name='lat' length='19'/>"
                    + Variable("lat", lats) + Variable("lon", lons) + Variable("time", new double[] { 0, 6, 12 })
                    + "<variable name='" + f.Key + "'><values>" + values + "</values></variable></netcdf>";
                var ms = new MemoryStream();
                // The gzip stream must be disposed before ToArray, or the compressed data would be
                // incomplete.
                using (var gz = new GZipStream(ms, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(doc);
                    gz.Write(bytes, 0, bytes.Length);
                }
                sb.AppendFormat("<result name='{0}' status='COMPLETED'>{1}</result>", f.Key, Convert.ToBase64String(ms.ToArray()));
            }
            // Each call writes a new temporary file, so sessions never share one.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, sb.Append("</response>").ToString());
            return file;
        }

        static string Variable(string name, double[] values)
        {
            return "<variable name='" + name + "'><values>"
                + string.Join(",", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture))) + "</values></variable>";
        }
    }
}
