/*
 * Builds a netCDF file with ncgen from generated CDL text, serves it through
 * EsseDataService.Server on a loopback port, and checks what EsseWebServiceDataProvider reads back
 * from it. ServiceFixture is built once for the test class that takes it, and its Url and Source
 * feed each provider. Each provider here gets its own folder from NewDir, so providers do not
 * share caches or metadata files. Expected values come from U, the same formula the CDL data is
 * generated from, so an assertion names a knot by its time, longitude and latitude indices.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using Xunit;

namespace Tests.EsseService
{
    /// <summary>
    /// The data service stand-in on a free loopback port, serving a netCDF file made by ncgen:
    /// uwnd and vwnd on 850 and 500 hPa, 2.5 degree global grid, 2005-03-01 every 6 hours.
    /// uwnd = 100000 * time index + 1000 * lon index + lat index (+ 0.5 at 500 hPa), vwnd = -uwnd.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Source ends in eight random hex digits, so each fixture instance serves a differently
        /// named .nc file, and any metadata-&lt;source&gt;.xml kept for it has its own name.
        /// </summary>
        public readonly string Url, Source = "svc" + Guid.NewGuid().ToString("N").Substring(0, 8), Dir;
        readonly EsseDataService.Server server;

        /// <summary>The value of uwnd in the fixture's file (vwnd is its negative).</summary>
        public static double U(int t, int lonIndex, int latIndex, int level)
        {
            // Worked example: U(2, 140, 34, 500) = 200000 + 140000 + 34 + 0.5 = 340034.5. The
            // largest value, U(3, 143, 72, 500) = 443072.5, stays inside uwnd's valid_range of -1
            // to 1e6.
            return 100000 * t + 1000 * lonIndex + latIndex + (level == 500 ? 0.5 : 0);
        }

        public ServiceFixture()
        {
            Dir = NewDir();
            StringBuilder cdl = new StringBuilder("netcdf t { dimensions: time = 4; pressure_level = 2; lat = 73; lon = 144;\n"
                + "variables: double time(time); time:units = \"hours since 2005-03-01 00:00:00\";\n"
                + "float pressure_level(pressure_level); pressure_level:units = \"hPa\";\n"
                + "float lat(lat); lat:units = \"degrees_north\"; float lon(lon); lon:units = \"degrees_east\";\n"
                + "float uwnd(time, pressure_level, lat, lon); uwnd:units = \"m/s\"; uwnd:valid_range = -1.f, 1.e6f;\n"
                + "float vwnd(time, pressure_level, lat, lon); uwnd:long_name = \"Zonal wind\";\n"
                + "data: time = 0, 6, 12, 18; pressure_level = 850, 500;\nlat = ");
            // Latitudes run from -90 to 90 and longitudes from -180 to 177.5, both in 2.5 degree
            // steps, so longitude 170 is index (170 + 180) / 2.5 = 140.
            cdl.Append(string.Join(",", Enumerable.Range(0, 73).Select(j => -90 + 2.5 * j)) + ";\nlon = ");
            cdl.Append(string.Join(",", Enumerable.Range(0, 144).Select(i => -180 + 2.5 * i)) + ";\n");
            foreach (int sign in new[] { 1, -1 })
            {
                // The second pass first ends the uwnd list with a semicolon; the vwnd list is
                // ended by the closing text written to the file.
                cdl.Append(sign > 0 ? "uwnd = " : ";\nvwnd = ");
                // Values follow the dimension order (time, pressure_level, lat, lon) with lon
                // fastest: k % 144 is the lon index, k / 144 % 73 the lat index, k / (73 * 144) %
                // 2 the level index (1 is 500 hPa, hence the 0.5) and k / (2 * 73 * 144) the time
                // index. "R" writes each double so it reads back exactly.
                cdl.Append(string.Join(",", Enumerable.Range(0, 4 * 2 * 73 * 144).Select(k =>
                    (sign * (100000 * (k / (2 * 73 * 144)) + 1000 * (k % 144) + k / 144 % 73 + 0.5 * (k / (73 * 144) % 2))).ToString("R"))));
            }
            File.WriteAllText(Path.Combine(Dir, "t.cdl"), cdl + ";\n}\n");
            // ncgen runs in Dir, so the relative t.cdl resolves there and <Source>.nc is written
            // beside it. A non-zero exit code fails the fixture before any server starts.
            Process ncgen = Process.Start(new ProcessStartInfo("ncgen", "-o " + Source + ".nc t.cdl") { WorkingDirectory = Dir, UseShellExecute = false });
            ncgen.WaitForExit();
            Assert.Equal(0, ncgen.ExitCode);

            int port = DMSP.DMSPTests.FreePort();
            server = new EsseDataService.Server(Path.Combine(Dir, Source + ".nc"));
            server.Start(port);
            Url = "http://127.0.0.1:" + port + "/ogsadai/EsseService";
        }

        /// <summary>A new folder holding esse.virtual.xml, which composes wind from uwnd and vwnd.</summary>
        public static string NewDir()
        {
            // The composite lists uwnd then vwnd; the test below reads wind's x as uwnd and y as
            // vwnd.
            string dir = Path.Combine(Path.GetTempPath(), "esse-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "esse.virtual.xml"), "<metadata><compositeParameter name='wind' display='Wind' localKey='wind' units='m/s'>"
                + "<components><parameter name='uwnd'/><parameter name='vwnd'/></components></compositeParameter></metadata>");
            return dir;
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    // netCDF-C is not thread-safe: the fixtures open their files one class at a time.
    [Collection("host")]
    public class EsseServiceTests : IClassFixture<ServiceFixture>
    {
        readonly ServiceFixture svc;

        public EsseServiceTests(ServiceFixture svc)
        {
            this.svc = svc;
        }

        [Fact]
        public void FieldsAreCutAcrossTheDatelineAndVectorsFromTheirComponents()
        {
            EsseWebServiceDataProvider p = new EsseWebServiceDataProvider(ServiceFixture.NewDir(), svc.Url, "EsseCdmResource", svc.Source);
            DateTime noon = new DateTime(2005, 3, 1, 12, 0, 0);
            EsseParameterDescription u = p.MetadataProvider.GetDescription("uwnd", "pressure_level", 500);
            // The rect runs from 170 eastward across the dateline to -170. That gives lon indices
            // 140..143 then 0..4, a width of 9, and lat indices 34..38. Data is indexed [lon,
            // lat], so Data[4, 2] is lon index 0 (-180) at lat index 36, and noon is time index 2.
            GeoUniformScalarField2d f = (GeoUniformScalarField2d)p.CreateDataSource(u, noon).GetData(new GeoRect(170, -170, -5, 5));
            Assert.Equal(170, f.GeoGrid.Longitudes.Origin);
            Assert.Equal(9, f.GeoGrid.Width);
            Assert.Equal(ServiceFixture.U(2, 140, 34, 500), f.Data[0, 0]);
            Assert.Equal(ServiceFixture.U(2, 0, 36, 500), f.Data[4, 2]);
            Assert.Equal(ServiceFixture.U(2, 4, 38, 500), f.Data[8, 4]);

            EsseParameterDescription wind = p.MetadataProvider.GetDescription("wind", "pressure_level", 850);
            // 18:00 is time index 3 and lon -10 is index 68, so Data[4, 2] lies at lon index 72,
            // lat index 36; y is vwnd, the negated uwnd.
            GeoUniformVector2dField2d w = (GeoUniformVector2dField2d)p.CreateDataSource(wind, noon.AddHours(6)).GetData(new GeoRect(-10, 10, -5, 5));
            Assert.Equal(ServiceFixture.U(3, 68, 34, 850), w.Data[0, 0].x);
            Assert.Equal(-ServiceFixture.U(3, 72, 36, 850), w.Data[4, 2].y);
            p.Dispose();
        }

        [Fact]
        public void TwoFetchesOfADayAtOnceBothGetTheField()
        {
            EsseWebServiceDataProvider p = new EsseWebServiceDataProvider(ServiceFixture.NewDir(), svc.Url, "EsseResource", svc.Source);
            IGrid2dDataSource source = p.CreateDataSource(p.MetadataProvider.GetDescription("uwnd", "pressure_level", 850), new DateTime(2005, 3, 1, 12, 0, 0));
            // As a layer's build and its value watcher do, each on a thread of its own.
            var fetches = Enumerable.Range(0, 2).Select(i => Task.Run(() => ((GeoUniformScalarField2d)source.GetData(new GeoRect(-10, 10, -5, 5))).Data[4, 2])).ToArray();
            // Both tasks read lon 0, lat 0 at noon and 850 hPa: U(2, 72, 36, 850) = 272036.
            Assert.All(fetches, f => Assert.Equal(ServiceFixture.U(2, 72, 36, 850), f.Result));
            p.Dispose();
        }
    }
}
