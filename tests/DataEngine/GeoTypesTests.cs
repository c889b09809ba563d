/*
 * Tests geographic rectangles, uniform grids and small keyed types. As these cases use it, GeoRect
 * takes west and east longitude, then south and north latitude. A west value greater than the east
 * value means the rectangle crosses the 180 meridian. The tests check splitting, intersection,
 * containment and inflation under that wrap, then cutting a uniform field, cloning a region and
 * keying a palette hash.
 */
using System.Linq;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using Xunit;

namespace Tests.DataEngine
{
    public class GeoTypesTests
    {
        [Fact]
        public void RectCrossingTheDatelineSplitsIntoTwoPieces()
        {
            // 170 to -170 splits at 180 into 170..180 and -180..-170, and the width is 10 + 10 =
            // 20. The eastern edge of the first piece reports -180, not 180.
            GeoRect[] parts = new GeoRect(170, -170, 0, 10).GetSimpleRects();
            Assert.Equal(2, parts.Length);
            Assert.Equal(new GeoRect(170, 180, 0, 10), parts[0]);
            Assert.Equal(new GeoRect(-180, -170, 0, 10), parts[1]);
            Assert.Equal(-180f, parts[0].UpperRight.Longitude);
            Assert.Equal(20f, new GeoRect(170, -170, 0, 10).WidthLongitude);
        }

        [Fact]
        public void IntersectJoinsPiecesThatMeetAtTheDateline()
        {
            // Intersecting the whole globe with a wrapping rectangle gives two pieces that meet at
            // 180. They are joined back into the one wrapping rectangle.
            GeoRect[] r = GeoRect.Intersect(new GeoRect(-180, 180, -90, 90), new GeoRect(170, -170, -5, 5));
            Assert.Equal(new[] { new GeoRect(170, -170, -5, 5) }, r);
        }

        [Fact]
        public void IntersectKeepsDisjointPiecesAndDropsNonOverlappingLatitudes()
        {
            // The wrap 100 to -100 covers 100..180 and -180..-100. Against -120..120 the overlaps
            // are 100..120 and -120..-100, and latitudes 0..10 and 5..20 overlap in 5..10.
            // Rectangles that only touch at latitude 10 give no piece.
            GeoRect[] r = GeoRect.Intersect(new GeoRect(100, -100, 0, 10), new GeoRect(-120, 120, 5, 20));
            Assert.Equal(2, r.Length);
            Assert.Contains(new GeoRect(100, 120, 5, 10), r);
            Assert.Contains(new GeoRect(-120, -100, 5, 10), r);
            Assert.Empty(GeoRect.Intersect(new GeoRect(0, 10, 0, 10), new GeoRect(0, 10, 10, 20)));
        }

        [Fact]
        public void ContainsFollowsTheWrap()
        {
            // The wrap covers 150..180 and -180..-150. -160..-140 goes past -150, and latitude 15
            // is past 10.
            GeoRect wrap = new GeoRect(150, -150, -10, 10);
            Assert.True(wrap.Contains(new GeoRect(170, -170, -5, 5)));
            Assert.False(wrap.Contains(new GeoRect(-160, -140, -5, 5)));
            Assert.False(wrap.Contains(new GeoRect(170, -170, -5, 15)));
        }

        [Fact]
        public void InflateScalesAboutTheCentreAndSaturatesAtTheGlobe()
        {
            // A factor of 2 about the centre doubles each side. Doubling 0..200 would give a width
            // of 400, so the width is capped at 360. Latitude 0..80 about 40 would reach 120, so
            // it is capped at 90.
            Assert.Equal(new GeoRect(-20, 20, -10, 10), GeoRect.Inflate(new GeoRect(-10, 10, -5, 5), 2, 2));
            GeoRect big = GeoRect.Inflate(new GeoRect(0, 200, 0, 80), 2, 2);
            Assert.Equal(360f, big.WidthLongitude);
            Assert.Equal(90f, big.TopLatitude);
        }

        [Fact]
        public void SelectDataCutsTheCoveringCells()
        {
            // Longitude knots run 0 to 22.5 and latitude knots run 0 to 7.5, both in steps of 2.5.
            GeoUniformGrid2d g = new GeoUniformGrid2d(new UniformGrid1d(10, 0, 2.5), new UniformGrid1d(4, 0, 2.5));
            ScalarArray2d a = new ScalarArray2d(10, 4);
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 4; j++)
                    a[i, j] = i * 10 + j;
            // The rectangle 3..8 by 1..4 widens to the knots around it: longitudes 2.5..10 and
            // latitudes 0..5. Data[2,1] is at longitude 7.5 (i = 3) and latitude 2.5 (j = 1), so
            // its value is 3*10 + 1 = 31.
            GeoUniformScalarField2d f = new GeoUniformScalarField2d(g, a).SelectData(new GeoRect(3, 8, 1, 4));
            Assert.Equal(new[] { 2.5, 5, 7.5, 10 }, f.GeoGrid.Longitudes.Knots);
            Assert.Equal(new[] { 0.0, 2.5, 5 }, f.GeoGrid.Latitudes.Knots);
            Assert.Equal(31.0, f.Data[2, 1]);
        }

        [Fact]
        public void RegionCloneKeepsItsGridSteps()
        {
            VisualEsse.EsseRegion region = new VisualEsse.EsseRegion();
            region.AddPoint(new double2(10, 40));
            region.AddPoint(new double2(12.5, 40));
            region.AddPoint(new double2(12.5, 45));
            VisualEsse.EsseRegion copy = (VisualEsse.EsseRegion)region.Clone();
            // The steps match the gaps between the points, 12.5 - 10 = 2.5 and 45 - 40 = 5, and
            // the clone keeps them.
            Assert.Equal(3, copy.PointsCount);
            Assert.Equal(2.5, copy.LonStep);
            Assert.Equal(5.0, copy.LatStep);
        }

        [Fact]
        public void PaletteHashKeysByProviderAlgorithmAndParameter()
        {
            PaletteHash hash = new PaletteHash();
            EsseParameterDescription p500 = new EsseParameterDescription(new VisualEsse.EsseParameter("airp", 500), "air", "Air", "K",
                PaletteDescription.Default, new VerticalCoordDescription("Pressure", "pl", "", "pressure_level"));
            EsseParameterDescription p850 = new EsseParameterDescription(new VisualEsse.EsseParameter("airp", 850), "air", "Air", "K",
                PaletteDescription.Default, new VerticalCoordDescription("Pressure", "pl", "", "pressure_level"));
            PaletteDescription bw = new PaletteDescription(new Range(0, 1), PaletteDescription.PaletteType.BlackAndWhiteHoles);
            hash.Add(typeof(string), typeof(int), p500, bw);
            // The key combines both types and the parameter, so changing the level from 500 to
            // 850, or changing the second type, misses.
            Assert.True(hash.Contains(typeof(string), typeof(int), p500));
            Assert.False(hash.Contains(typeof(string), typeof(int), p850));
            Assert.False(hash.Contains(typeof(string), typeof(long), p500));
            Assert.Equal(PaletteDescription.PaletteType.BlackAndWhiteHoles, hash[typeof(string), typeof(int), p500].type);
        }
    }
}
