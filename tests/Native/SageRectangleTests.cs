/*
 * Checks SageRectangle's arithmetic, overlap, containment and normalising. Pixels reads the four
 * pixel fields in a fixed order so each result compares as one array. Results are traced with
 * small numbers to show rounding and edge rules.
 */
using System;
using ManagedSail;
using Xunit;

namespace Tests.Native
{
    public class SageRectangleTests
    {
        private static int[] Pixels(SageRectangle r)
        {
            return new[] { r.X, r.Y, r.Width, r.Height };
        }

        [Fact]
        public void DivisionByADisplayIsUndoneByMultiplication()
        {
            SageRectangle display = new SageRectangle(10, 20, 200, 100);
            // Dividing by a display gives a rectangle relative to it, and multiplying by the same
            // display restores the pixels.
            Assert.Equal(new[] { 60, 20, 100, 50 }, Pixels(display * (new SageRectangle(60, 20, 100, 50) / display)));
            // Addition is component-wise.
            Assert.Equal(new[] { 11, 22, 33, 44 }, Pixels(new SageRectangle(1, 2, 3, 4) + new SageRectangle(10, 20, 30, 40)));
            // 101/2 = 50.5 becomes 51, 3/2 = 1.5 becomes 2 and 1/2 = 0.5 becomes 1, so halves
            // round up in these cases.
            Assert.Equal(new[] { 0, 1, 51, 2 }, Pixels(new SageRectangle(0, 1, 101, 3) / 2f));
        }

        [Fact]
        public void OverlapTreatsPixelEdgesAsInclusiveAndReportsTheIntersection()
        {
            SageRectangle r = new SageRectangle(0, 0, 10, 10), com = new SageRectangle();
            // The two rectangles share pixels 5 to 9 on both axes.
            Assert.True(r.IsOverLap(new SageRectangle(5, 5, 10, 10), com));
            Assert.Equal(new[] { 5, 5, 5, 5 }, Pixels(com));
            Assert.True(r.IsOverLap(new SageRectangle(9, 9, 1, 1), com));
            // A single shared pixel at the last column and row still counts.
            Assert.Equal(new[] { 9, 9, 1, 1 }, Pixels(com));
            // Starting at 10 touches no pixel of a rectangle covering 0 to 9.
            Assert.False(r.IsOverLap(new SageRectangle(10, 0, 5, 5)));
            Assert.False(r.IsOverLap(new SageRectangle(0, 10, 5, 5)));
        }

        [Fact]
        public void FloatOverlapClipsTheBounds()
        {
            SageRectangle com = new SageRectangle();
            // The second bound of each pair is clipped to 1, so the overlap spans 0.5 to 1.
            Assert.True(new SageRectangle().IsOverLap(0.5f, 2f, 0.5f, 2f, com));
            // Scaling that overlap by 100 gives 50 at each component.
            Assert.Equal(new[] { 50, 50, 50, 50 }, Pixels(new SageRectangle(0, 0, 100, 100) * com));
            // The first pair starts at 1.5, beyond the clipped bound.
            Assert.False(new SageRectangle().IsOverLap(1.5f, 2f, 0f, 1f, com));
        }

        [Fact]
        public void ContainmentIncludesTheFarEdge()
        {
            SageRectangle outer = new SageRectangle(0, 0, 10, 10), inner = new SageRectangle(2, 2, 3, 3);
            Assert.True(outer.IsInRect(10f, 10f));
            // 10.5 lies past the far edge.
            Assert.False(outer.IsInRect(10.5f, 0f));
            Assert.True(outer.IsInRect(inner));
            Assert.False(inner.IsInRect(outer));
        }

        [Fact]
        public void NormalizeDividesByTheDisplayAndRefusesAnEmptyOne()
        {
            SageRectangle r = new SageRectangle(960, 540, 960, 540);
            // Boundaries are refreshed from the pixel values first, so Normalize divides current
            // values.
            r.UpdateBoundary();
            r.Normalize(1920, 1080);
            Assert.Equal(new[] { 960, 540, 960, 540 }, Pixels(new SageRectangle(0, 0, 1920, 1080) * r));
            // A zero-width display cannot be divided by, so both overloads throw.
            Assert.Throws<Exception>(() => r.Normalize(0, 1080));
            Assert.Throws<Exception>(() => r.Normalize(new SageRectangle(0f, 0f, 0f, 1f)));
        }

        [Fact]
        public void LocateDerivesTheOriginFromShrunkBounds()
        {
            SageRectangle r = new SageRectangle(0, 0, 100, 100);
            r.Shrink(0.25f, 0.25f);
            r.Locate();
            // The origin moves to 50, 50 while width and height stay 100.
            Assert.Equal(new[] { 50, 50, 100, 100 }, Pixels(r));
        }
    }
}
