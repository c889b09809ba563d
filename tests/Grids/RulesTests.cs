/*
 * Checks the rules under the plug-in's behaviour in isolation. The colour map algorithm is run
 * directly on small hand-built fields, so vertex order, colour and strip indices can be traced by
 * hand. The response provider is read straight from a written file to check its grid, time steps
 * and field extraction. One test drives zoom and pan through Session to see when the layer reuses
 * its built geometry and when it rebuilds.
 */
using System;
using System.Drawing;
using System.Linq;
using Microsoft.DirectX.Direct3D;
using VisualEsse;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using VisualEsse.Plugins;
using VisualEsse.Visualization;
using VisualEsse.Visualization.VertexTypes;
using Xunit;

namespace Tests.Grids
{
    /// <summary>
    /// The rules under the jobs: rebuild decisions, the colour map's geometry, the saved
    /// response's fields.
    /// </summary>
    [Collection("host")]
    public class RulesTests
    {
        static GeoUniformScalarField2d Field(double[,] data, double lon0, double lat0, double step)
        {
            // The first array dimension becomes longitudes and the second latitudes, both with the
            // same origin step; a 3 by 2 array has 3 longitudes and 2 latitudes.
            return new GeoUniformScalarField2d(new GeoUniformGrid2d(new UniformGrid1d(data.GetLength(0), lon0, step),
                new UniformGrid1d(data.GetLength(1), lat0, step)), new ScalarArray2d(data));
        }

        [Fact]
        public void ASlightZoomKeepsTheBuiltRegionWhileAStrongZoomOrAPanRebuilds()
        {
            using (var s = new Session(Session.WriteResponse()))
            {
                SurfaceDrawings layer = s.Layers.Single();
                object first = s.Settle(layer);
                // An altitude of 0.85 times the old one keeps the view inside the already built
                // region, so Settle returns the same object.
                s.Zoom(0.85);
                Assert.Same(first, s.Settle(layer));
                // Halving the altitude rebuilds, giving a new geometry object.
                s.Zoom(0.5);
                object second = s.Settle(layer);
                Assert.NotSame(first, second);
                // Latitude 0, longitude 90: panning to a new centre rebuilds again.
                s.Look(0, 90);
                Assert.NotSame(second, s.Settle(layer));
                GeoRect built = Session.Get<GeoRect>(layer, "visibleRect");
                // The rebuilt region lies within 45 degrees of longitude on each side of the new
                // centre.
                Assert.True(built.LeftLongitude > 45 && built.RightLongitude < 135);
            }
        }

        [Fact]
        public void ColourMapMakesAVertexPerKnotColouredByThePaletteAndAStripPerColumnPair()
        {
            var algorithm = new ColorMapAlgorithm();
            algorithm.PaletteDescription = new PaletteDescription(new VisualEsse.DataEngine.Types.Range(0, 10),
                PaletteDescription.PaletteType.RedGreenBlue, PaletteDescription.MinMaxType.Metadata);
            var go = new D3DCompositeGeometricObject(new Device());
            // Three longitudes from 20 and two latitudes from 40, step 2.5, give six knots.
            algorithm.Work(Field(new double[,] { { 0, 10 }, { 5, 5 }, { 10, 0 } }, 20, 40, 2.5), go);

            var pg = go.GetPrimitives<PositionColor>().Single();
            Assert.Equal(6, pg.VertexArray.VerticesNumber);
            // Vertices run longitude-major with two per column, so index 3 is longitude index 1
            // and latitude index 1: (22.5, 42.5), value 5.
            PositionColor v = pg.VertexArray[3];
            // X and Y are longitude and latitude with Z at 0, a flat grid rather than the layer's
            // sphere.
            Assert.Equal(new[] { 22.5f, 42.5f, 0f }, new[] { v.X, v.Y, v.Z });
            // Value 5 in 0..10 is fraction 0.5.
            Color c = LinearPalette.RedGreenBluePalette.GetColor(0.5);
            Assert.Equal(Color.FromArgb(Math.Min(algorithm.Opacity, (int)c.A), c).ToArgb(), v.color);
            Assert.Equal(2, pg.Primitives.Count);
            // Each strip interleaves a column with the next: column 0 holds vertices 0 and 1,
            // column 1 holds 2 and 3.
            Assert.Equal(new[] { 0, 2, 1, 3 }, pg.Primitives[0].Indices);
            Assert.Equal(new[] { 2, 4, 3, 5 }, pg.Primitives[1].Indices);
            // Four indices per strip give two triangles.
            Assert.All(Enumerable.Range(0, 2), i => Assert.Equal(2, pg.Primitives[i].NumberOfPrimitives));

            // 300 by 300 knots: more vertices than 16-bit indices reach. The last strip ends at the last knot.
            go = new D3DCompositeGeometricObject(new Device());
            // 90000 knots with origin 0 and step 1, so X and Y equal the knot's indices.
            algorithm.Work(Field(new double[300, 300], 0, 0, 1), go);
            pg = go.GetPrimitives<PositionColor>().Single();
            var last = pg.Primitives[pg.Primitives.Count - 1].Indices;
            // Index 89999 is the last knot; it lies past 65535, so the index chain must still
            // reach it.
            v = pg.VertexArray[last[last.Length - 1]];
            Assert.Equal(new[] { 299f, 299f }, new[] { v.X, v.Y });
        }

        [Fact]
        public void SavedResponseGivesGridTimeStepsAndTheFieldAtTheStepBefore()
        {
            // Reads the written file directly, without a host or layer.
            var provider = new EsseResponseDataProvider(Session.WriteResponse(), Session.Home);
            Assert.Equal(new GeoPoint(-90, -180), provider.GridMin);
            Assert.Equal(new GeoPoint(90, 180), provider.GridMax);
            Assert.Equal(new GeoPoint(10, 10), provider.GridStep);
            Assert.Equal(Session.Start.AddHours(12), provider.TimeMax);
            // 21600 seconds in the file's time series.
            Assert.Equal(TimeSpan.FromHours(6), provider.TimeStep);

            var slp = provider.MetadataProvider.GetDescription("slp", "surface", 0);
            // 11 h lies between steps, so the field of the 6 h step (t = 1) is returned.
            var field = (GeoUniformScalarField2d)provider.CreateDataSource(slp, Session.Start.AddHours(11)).GetData(new GeoRect(-15, 25, 5, 28));
            // The requested rectangle is trimmed to the 10 degree knots it covers: four longitudes
            // and two latitudes.
            Assert.Equal(new[] { 4, 2 }, new[] { field.GeoGrid.Width, field.GeoGrid.Height });
            Assert.Equal(-10, field.GeoGrid.Longitudes.Origin);
            // Knot (3, 1) is longitude 20 and latitude 20 at t = 1: 1000 + 2 + 4 + 1; compared to
            // four decimals.
            Assert.Equal(1000 + 2 + 4 + 1, field.Data[3, 1], 4);
            // The file carries only air and slp, so any other parameter cannot be served.
            Assert.Throws<DataIsNotAvailableException>(() => provider.CreateDataSource(
                new EsseParameterDescription(new EsseParameter("tcdc", 0), "tcdc", "", "", PaletteDescription.Default), Session.Start));
        }
    }
}
