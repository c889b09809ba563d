/*
 * Runs Isoline2dPlotter, CloudMap and VectorMarkers on small fields whose knots sit on integer
 * longitudes and latitudes. It checks the vertices, colours and labels they leave in a
 * D3DCompositeGeometricObject, and also checks Spline. Field builds scalar fields, Palette maps a
 * range onto the red-green-blue palette, and Drawn turns each primitive into its vertices so
 * positions can be compared with the data. The last test switches the layer's Algorithm inside a
 * Session, so each algorithm also builds from fetched fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.DirectX.Direct3D;
using VisualEsse;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using VisualEsse.Plugins;
using VisualEsse.UI;
using VisualEsse.Visualization;
using VisualEsse.Visualization.VertexTypes;
using Xunit;

namespace Tests.Grids
{
    /// <summary>
    /// The algorithms that the layer's combo offers, on small known fields.
    /// </summary>
    [Collection("host")]
    public class AlgorithmsTests
    {
        static PaletteDescription Palette(double min, double max)
        {
            // With the range taken from metadata, level k + 1 in the isoline test is coloured at
            // (k + 1) / (max - min) of the palette.
            return new PaletteDescription(new VisualEsse.DataEngine.Types.Range(min, max),
                PaletteDescription.PaletteType.RedGreenBlue, PaletteDescription.MinMaxType.Metadata);
        }

        /// <summary>Knots at lon 0..width-1 and lat 0..height-1 (step 1).</summary>
        static GeoUniformScalarField2d Field(int width, int height, Func<int, int, double> f)
        {
            // Indexed [lon, lat], the order Data has in the fields these algorithms read.
            var data = new double[width, height];
            for (int i = 0; i < width; i++)
                for (int j = 0; j < height; j++)
                    data[i, j] = f(i, j);
            return new GeoUniformScalarField2d(new GeoUniformGrid2d(new UniformGrid1d(width, 0, 1), new UniformGrid1d(height, 0, 1)),
                new ScalarArray2d(data));
        }

        /// <summary>The vertices of each drawn primitive.</summary>
        static List<PositionColor[]> Drawn(CompositeGeometricObject go)
        {
            var result = new List<PositionColor[]>();
            foreach (var pg in go.GetPrimitives<PositionColor>())
                for (int p = 0; p < pg.Primitives.Count; p++)
                    result.Add(pg.Primitives[p].Indices.Select(i => pg.VertexArray[i]).ToArray());
            return result;
        }

        [Fact]
        public void IsolinesOfAGradientAreStraightEvenlySpacedAndLabelled()
        {
            var plotter = new Isoline2dPlotter { PaletteDescription = Palette(0, 11) };
            var go = new D3DCompositeGeometricObject(new Device());
            // The ten levels 1 .. 10 fall on knots: a knot equal to a level counts as above it.
            plotter.Work(Field(12, 4, (i, j) => i), go);

            List<PositionColor[]> lines = Drawn(go);
            // A field equal to its lon index crosses level k + 1 along the column x = k + 1, from
            // the bottom row y = 0 to the top row y = 3.
            Assert.Equal(10, lines.Count);
            for (int k = 0; k < 10; k++)
            {
                Assert.All(lines[k], v => Assert.Equal(k + 1, v.X, 3));
                Assert.Equal(0, lines[k].Min(v => v.Y), 3);
                Assert.Equal(3, lines[k].Max(v => v.Y), 3);
                // Level 5, for example, sits at 5 / 11 ≈ 0.4545 of the 0..11 range; the alpha is
                // the plotter's Opacity.
                Color c = LinearPalette.RedGreenBluePalette.GetColor((k + 1) / 11.0);
                Assert.Equal(Color.FromArgb(plotter.Opacity, c).ToArgb(), lines[k][0].color);
            }
            Assert.Equal(Enumerable.Range(1, 10).Select(k => k.ToString()), go.TextLabels.Select(l => l.Text));
            Assert.Equal(Enumerable.Range(1, 10).Select(k => (double)k), go.TextLabels.Select(l => l.X));
        }

        [Fact]
        public void IsolinesCloseAroundAPeakAndAFlatFieldHasNone()
        {
            var plotter = new Isoline2dPlotter { PaletteDescription = Palette(0, 11) };
            var go = new D3DCompositeGeometricObject(new Device());
            // Only the level 1 lies below the peak, about half way from it to its neighbours.
            plotter.Work(Field(3, 3, (i, j) => i == 1 && j == 1 ? 1.9 : 0), go);
            PositionColor[] ring = Drawn(go).Single();
            Assert.Equal(ring[0].X, ring[ring.Length - 1].X, 3);
            Assert.Equal(ring[0].Y, ring[ring.Length - 1].Y, 3);
            // Each edge from the peak to a neighbour meets level 1 at (1.9 - 1) / 1.9 ≈ 0.47 from
            // the centre, inside the 0.4 to 0.75 band of L1 distance.
            Assert.All(ring, v => Assert.InRange(Math.Abs(v.X - 1) + Math.Abs(v.Y - 1), 0.4, 0.75));

            go = new D3DCompositeGeometricObject(new Device());
            // Every knot equals level 2 and so counts as above it; no edge crosses any level.
            plotter.Work(Field(3, 3, (i, j) => 2), go);
            Assert.Equal(0, go.Count);
            Assert.Empty(go.TextLabels);
        }

        [Fact]
        public void IsolineSplinesPassThroughTheirPointsUpToTheLast()
        {
            var spline = new Spline(new double[] { 0, 1, 4, 9 });
            Assert.Equal(0, spline[0], 9);
            // With four points the parameter puts point i at i / 3, so 2/3 gives the third point,
            // 4.
            Assert.Equal(4, spline[2.0 / 3], 9);
            Assert.Equal(9, spline[1], 9);
            // Two points make the straight segment.
            var line = new Spline(new double[] { 2, 6 });
            // Halfway along two points gives their mean, (2 + 6) / 2 = 4.
            Assert.Equal(4, line[0.5], 9);
            Assert.Equal(6, line[1], 9);
        }

        [Fact]
        public void CloudOpacityFollowsTheValues()
        {
            var clouds = new CloudMap { PaletteDescription = Palette(0, 10) };
            var go = new D3DCompositeGeometricObject(new Device());
            // Values 0, 5 and 10 across lon in a 0..10 range; only the knots of the bottom row at
            // whole X are kept below, one per lon.
            clouds.Work(Field(3, 2, (i, j) => 5 * i), go);
            var pg = go.GetPrimitives<PositionColor>().Single();
            var knots = Enumerable.Range(0, pg.VertexArray.VerticesNumber).Select(i => pg.VertexArray[i])
                .Where(v => v.Y == 0 && v.X == Math.Round(v.X)).OrderBy(v => v.X).Select(v => Color.FromArgb(v.color).A).ToArray();
            Assert.Equal(3, knots.Length);
            // Value 0 is fully transparent, and the value 10 keeps between 75% and all of the
            // map's Opacity.
            Assert.Equal(0, knots[0]);
            Assert.True(knots[1] < knots[2]);
            Assert.InRange(knots[2], 0.75 * clouds.Opacity, clouds.Opacity);
            Assert.All(Enumerable.Range(0, pg.Primitives.Count), p => Assert.True(pg.Primitives[p].AlphaBlendingEnabled));
        }

        [Fact]
        public void VectorMarkersPointAlongTheVectorsColouredByLength()
        {
            var vectors = new Vector2dArray2d(3, 3);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    vectors.Data[i, j] = new Vector2d(0, 2);
            var field = new GeoUniformVector2dField2d(new GeoUniformGrid2d(new UniformGrid1d(3, 0, 1), new UniformGrid1d(3, 0, 1)), vectors);
            var markers = new VectorMarkers { PaletteDescription = Palette(0, 4) };
            var go = new D3DCompositeGeometricObject(new Device());
            markers.Work(field, go);

            PositionColor[] v = Drawn(go).Single();
            Assert.True(v.Length > 0 && v.Length % 3 == 0);
            // Every vector (0, 2) has length 2, half of the 0..4 range, so every triangle takes
            // the colour at 0.5.
            int colour = LinearPalette.RedGreenBluePalette.GetColor(0.5).ToArgb();
            for (int t = 0; t < v.Length; t += 3)
            {
                // The tip (second vertex) lies north of the base's middle, on the same meridian.
                Assert.True(v[t + 1].Y > (v[t].Y + v[t + 2].Y) / 2);
                Assert.Equal((v[t].X + v[t + 2].X) / 2, v[t + 1].X, 4);
                Assert.Equal(colour, v[t].color);
            }
        }

        [Fact]
        public void EachAlgorithmOfTheComboBuildsInTheProgram()
        {
            // Constant components 3 and 4 make a wind of length 5 at every knot.
            var wind = new Dictionary<string, Func<double, double, int, double>>
            {
                { "uwnd", (lon, lat, t) => 3 },
                { "vwnd", (lon, lat, t) => 4 },
            };
            using (var s = new Session(Session.WriteResponse(wind)))
            {
                SurfaceDrawings layer = s.Layers.Single();
                var tab = Session.Get<GridParameterControlTab>(layer, "controlTab");
                var selector = Session.Get<MultiStepSelector>(tab.DataSourceControl, "parameterSelector");
                var meta = (EsseMetadataProvider)Session.Get<DataProvider>(layer, "dataProvider").MetadataProvider;
                selector.SelectedItem = meta.GetDescription("slp", "surface", 0);
                s.Settle(layer);
                layer.Algorithm = typeof(Isoline2dPlotter);
                var go = (CompositeGeometricObject)s.Settle(layer);
                Assert.NotEmpty(go.TextLabels);
                layer.Algorithm = typeof(CloudMap);
                Assert.NotSame(go, s.Settle(layer));

                selector.SelectedItem = meta.GetDescription("wind", "surface", 0);
                // The composite wind makes the selected parameter two-dimensional, which
                // VectorMarkers needs.
                Assert.Equal(2, layer.SelectedParameter.Dimension);
                layer.Algorithm = typeof(VectorMarkers);
                go = (CompositeGeometricObject)s.Settle(layer);
                Assert.Equal(VisualEsse.Visualization.PrimitiveType.TriangleList, go.GetPrimitives<PositionColor>().Single().Primitives[0].Type);
            }
        }
    }
}
