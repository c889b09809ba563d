/*
 * Tests EsseWebServiceDataProvider and its MetadataProvider. Home copies the metadata files
 * shipped with the plug-ins into a fresh folder. Provider passes "offline" as the service address,
 * so the catalogue, the selector tree, the time range and the grid are checked against those
 * files. The last test generates a coarse netCDF file with ncgen, serves it with
 * EsseDataService.Server on a free port, and fetches a field at the grid's eastern edge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using Xunit;

namespace Tests.DataEngine
{
    public class ProviderTests
    {
        /// <summary>
        /// 06:00 on the day; the last test uses only its Date.
        /// </summary>
        static readonly DateTime Moment = new DateTime(2005, 3, 1, 6, 0, 0);

        /// <summary>A home folder holding the metadata files that ship with the plug-ins.</summary>
        static string Home()
        {
            string home = CacheTests.TempDir();
            // The files must exist under Plugins/VisualEsse in the test output folder, or
            // File.Copy throws.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "VisualEsse");
            foreach (string f in new[] { "metadata.xml", "esse.virtual.xml" })
                File.Copy(Path.Combine(shipped, f), Path.Combine(home, f));
            return home;
        }

        /// <summary>A provider whose service can't be reached, so it reads metadata.xml.</summary>
        static EsseWebServiceDataProvider Provider()
        {
            return new EsseWebServiceDataProvider(Home(), "offline", "EsseResource", Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void CatalogueComesFromTheLocalMetadata()
        {
            MetadataProvider meta = Provider().MetadataProvider;
            // air at 500 maps to the local key airp with a palette range of 220..280. At 850 the
            // range is 200..310, so the palette depends on the level.
            EsseParameterDescription air = meta.GetDescription("air", "pressure_level", 500);
            Assert.Equal("airp", air.LocalKey);
            Assert.Equal("K", air.Units);
            Assert.Equal(new Range(220, 280), air.PaletteDescription.range);
            Assert.Equal(PaletteDescription.MinMaxType.Metadata, air.PaletteDescription.minmaxType);
            Assert.Equal(200, air.PaletteDescription.Opacity);
            Assert.Equal(new Range(200, 310), meta.GetDescription("airp", 850).PaletteDescription.range);
            Assert.Equal(0, meta.GetDescription("slp", "surface", 0).Level);
            Assert.True(meta.Exists(new VisualEsse.EsseParameter("uwnd", 1000)));
            Assert.False(meta.Exists(new VisualEsse.EsseParameter("uwnd", 300)));
            // wind has two components, uwnd and vwnd, each carrying the requested level 850.
            EsseParameterDescription wind = meta.GetDescription("wind", "pressure_level", 850);
            Assert.Equal(2, wind.Dimension);
            Assert.Equal(new[] { "uwnd", "vwnd" }, wind.Components.Select(c => c.Name));
            Assert.Equal(850, wind.Components[1].Level);
        }

        [Fact]
        public void SelectorWalksParameterCoordinateLevelAndDescription()
        {
            IComplexSelector s = (IComplexSelector)Provider().MetadataProvider;
            // The path is filled one level at a time: parameter, vertical coordinate, level, then
            // description. Each later level's values depend on the earlier entries.
            object[] path = new object[s.Levels];
            path[0] = s.ValuesAtLevel(0, path).Cast<object>().First();
            // Parameter names come back in alphabetical order. The first, Air temperature, has 2
            // vertical coordinates.
            Assert.Equal(new[] { "Air temperature", "Meridional wind", "Sea level pressure", "Wind", "Zonal wind" },
                s.ValuesAtLevel(0, path).Cast<object>().Select(o => o.ToString()));
            Assert.Equal(2, s.GetNumberOfValuesAtLevel(1, path));
            path[1] = s.ValuesAtLevel(1, path).Cast<object>().Last();
            Assert.Equal(new object[] { 1000, 850, 500 }, s.ValuesAtLevel(2, path).Cast<object>().OrderByDescending(o => o));
            path[2] = 850;
            EsseParameterDescription d = (EsseParameterDescription)s.ValuesAtLevel(3, path).Cast<object>().Single();
            Assert.Equal("airp", d.LocalKey);
            // Find reverses the walk, returning the same coordinate object and description that
            // were picked.
            object[] found = s.Find(d);
            Assert.Equal(path[0], found[0]);
            Assert.Same(path[1], found[1]);
            Assert.Same(d, found[3]);
            // The first entry is air on surface, which is not the airp at 850 found above.
            EsseParameterDescription first = (EsseParameterDescription)ComplexSelectorUtils.GetFirstEntry(s);
            Assert.Equal("air", first.LocalKey);
            Assert.Equal("surface", first.VerticalCoord.Name);
            Assert.NotEqual(first.ToString(), d.ToString());
        }

        [Fact]
        public void ProviderTimeAndGridComeFromTheMetadata()
        {
            DataProvider p = Provider();
            // Six-hourly steps from the start of 2000 to 2009-12-31 18:00. GeoPoint takes latitude
            // first here, so the grid starts at -90, -180 with a step of 2.5.
            Assert.Equal(new DateTime(2000, 1, 1), p.TimeMin);
            Assert.Equal(new DateTime(2009, 12, 31, 18, 0, 0), p.TimeMax);
            Assert.Equal(TimeSpan.FromHours(6), p.TimeStep);
            Assert.Equal(new GeoPoint(2.5f, 2.5f), p.GridStep);
            Assert.Equal(new GeoPoint(-90, -180), p.GridMin);
            Assert.Equal(90f, p.GridMax.Latitude);
        }

        [Fact]
        public void RegionOutsideTheDataIsNotAvailable()
        {
            EsseWebServiceDataProvider p = Provider();
            IGrid2dDataSource source = p.CreateDataSource(p.MetadataProvider.GetDescription("uwnd", "pressure_level", 850), Moment);
            // Latitudes 95..99 lie beyond 90, so GetData throws DataIsNotAvailableException.
            Assert.Throws<DataIsNotAvailableException>(() => source.GetData(new GeoRect(0, 10, 95, 99)));
        }

        /// <summary>
        /// The data service stand-in serving a 9 degree global grid, 40 by 20 cells in the day's
        /// storage, which its 6 by 3 parts don't divide evenly; air = 1000 * lon index + lat index.
        /// </summary>
        [Fact]
        public void FieldAtTheEdgeOfAnUnevenlyPartedGridIsFetched()
        {
            string dir = CacheTests.TempDir();
            // 21 latitudes from -90 and 40 longitudes from -180, both in steps of 9. The value at
            // flat index k is 1000*(k % 40) + k / 40, that is 1000 times the longitude index plus
            // the latitude index.
            File.WriteAllText(Path.Combine(dir, "t.cdl"), "netcdf t { dimensions: time = 1; lat = 21; lon = 40;\nvariables: double time(time); time:units = \"hours since 2005-03-01 00:00:00\";\n"
                + "float lat(lat); lat:units = \"degrees_north\"; float lon(lon); lon:units = \"degrees_east\";\nfloat air(time, lat, lon); air:units = \"K\";\n"
                + "data: time = 0;\nlat = " + string.Join(",", Enumerable.Range(0, 21).Select(j => -90 + 9 * j)) + ";\nlon = " + string.Join(",", Enumerable.Range(0, 40).Select(i => -180 + 9 * i))
                + ";\nair = " + string.Join(",", Enumerable.Range(0, 21 * 40).Select(k => 1000 * (k % 40) + k / 40)) + ";\n}\n");
            // Runs in dir, so coarse.nc is written next to t.cdl.
            Process ncgen = Process.Start(new ProcessStartInfo("ncgen", "-o coarse.nc t.cdl") { WorkingDirectory = dir, UseShellExecute = false });
            ncgen.WaitForExit();
            int port = Tests.DMSP.DMSPTests.FreePort();
            EsseDataService.Server server = new EsseDataService.Server(Path.Combine(dir, "coarse.nc"));
            server.Start(port);
            try
            {
                EsseWebServiceDataProvider p = new EsseWebServiceDataProvider(Home(), "http://127.0.0.1:" + port + "/ogsadai/EsseService", "EsseResource", "coarse");
                // Longitudes 150..171 take knots 153, 162 and 171, which is a width of 3 ending at
                // the last column, 39. Latitudes from 60 start at 63, index 17. So Data[0,0] =
                // 37*1000 + 17 = 37017, and Data[2,2] = 39019.
                GeoUniformScalarField2d f = (GeoUniformScalarField2d)p.CreateDataSource(p.MetadataProvider.GetDescription("air", "surface", 0), Moment.Date)
                    .GetData(new GeoRect(150, 171, 60, 90));
                Assert.Equal(3, f.GeoGrid.Width);
                Assert.Equal(37017.0, f.Data[0, 0]);
                Assert.Equal(39019.0, f.Data[2, 2]);
                p.Dispose();
            }
            finally
            {
                // Stopped in finally, so the server ends even when an assertion fails.
                server.Stop();
            }
        }
    }
}
