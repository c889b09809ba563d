/*
 * Each rectangle is kept in two forms: integer pixel fields x, y, width and height, and float
 * bounds left, right, bottom and top. The float bounds hold either normalized 0–1 fractions or
 * pixel coordinates copied in by UpdateBoundary. The operators convert between the two forms:
 * dividing a pixel rect by a display rect yields fractions, and multiplying a display rect by a
 * fractional rect maps those fractions back to pixels. Overlap and containment tests come in pixel
 * and float forms and report the intersection through a rect the caller supplies. Methods change
 * the instance in place, while every operator returns a new instance.
 */
using System;
using System.Linq;

namespace ManagedSail
{
    public class SageRectangle : IDisposable
    {
        /// <summary>
        /// Pixel geometry; the intersection helpers treat the right edge as x + width - 1 and the
        /// far vertical edge as y + height - 1, so both ends are inclusive.
        /// </summary>
        private int x, y, width, height;
        /// <summary>
        /// Float bounds; the pixel constructor and the parameterless one start them as the unit
        /// square 0..1, while UpdateBoundary overwrites them with pixel coordinates.
        /// </summary>
        private float left, right, bottom, top;

        public SageRectangle(int rx, int ry, int rw, int rh)
        {
            this.x = rx;
            this.y = ry;
            this.width = rw;
            this.height = rh;
            this.left = 0;
            this.right = 1;
            this.bottom = 0;
            this.top = 1;
        }

        /// <summary>
        /// Sets only the float bounds, in left, right, bottom, top order; the pixel fields stay
        /// zero until Locate or an operator fills them.
        /// </summary>
        public SageRectangle(float l, float r, float b, float t)
        {
            this.x = 0;
            this.y = 0;
            this.width = 0;
            this.height = 0;
            this.left = l;
            this.right = r;
            this.bottom = b;
            this.top = t;
        }

        public SageRectangle()
        {
            this.x = 0;
            this.y = 0;
            this.width = 0;
            this.height = 0;
            this.left = 0;
            this.right = 1;
            this.bottom = 0;
            this.top = 1;
        }


        // Accessors
        public int X { get { return this.x; } }
        public int Y { get { return this.y; } }
        public int Width { get { return this.width; } }
        public int Height { get { return this.height; } }
        /// <summary>
        /// These cast the float bounds to int, truncating toward zero, so a normalized bound of
        /// 0.75 reads as 0 and only an exact 1 reads as 1.
        /// </summary>
        public int Left { get { return (int)this.left; } }
        public int Right { get { return (int)this.right; } }
        public int Top { get { return (int)this.top; } }
        public int Bottom { get { return (int)this.bottom; } }

        // Operators overloading
        
        // Add two rects of the same size
        public static SageRectangle operator +(SageRectangle a, SageRectangle b)
        {
            // Sums each pixel field pairwise; the float bounds are not combined and keep the
            // default 0..1 from the parameterless constructor.
            SageRectangle result = null;
            result = new SageRectangle();
            result.x = a.x + b.x;
            result.y = a.y + b.y;
            result.width = a.width + b.width;
            result.height = a.height + b.height;
            return result;
        }

        // Normalize based on a display
        public static SageRectangle operator /(SageRectangle a, SageRectangle b)
        {
            // Expresses a as fractions of b: with a = (60, 20, 100, 50) and b = (10, 20, 200,
            // 100), left = 50/200 = 0.25, right = 150/200 = 0.75, bottom = 0, top = 50/100 = 0.5.
            // A zero width or height in b gives infinity or NaN rather than an exception, because
            // the division is done in float.
            SageRectangle result = null;
            result = new SageRectangle();
            result.left = (float)(a.x - b.x) / (float)(b.width);
            result.right = (float)(a.x + a.width - b.x) / (float)(b.width);
            result.bottom = (float)(a.y - b.y) / (float)(b.height);
            result.top = (float)(a.y + a.height - b.y) / (float)(b.height);
            return result;
        }

        public static SageRectangle operator /(SageRectangle a, float div)
        {
            SageRectangle result = null;

            result = new SageRectangle();
            // Each field is rounded half up with Floor(v + 0.5): a width of 101 divided by 2 gives
            // Floor(50.5 + 0.5) = 51.
            result.x = (int)Math.Floor(1.0 * a.x / div + 0.5);
            result.y = (int)Math.Floor(1.0 * a.y / div + 0.5);
            result.width = (int)Math.Floor(1.0 * a.width / div + 0.5);
            result.height = (int)Math.Floor(1.0 * a.height / div + 0.5);
            return result;
        }


        public static SageRectangle operator *(SageRectangle a, SageRectangle b)
        {

            SageRectangle result = null;

            result = new SageRectangle();
            // Inverse of the rect division: with a = (10, 20, 200, 100) and b's bounds 0.25, 0.75,
            // 0, 0.5, x = Floor(50.5) = 50, width = Floor(150.5) - 50 = 100, y = 0, height =
            // Floor(50.5) - 0 = 50, and the translate then gives x = 60, y = 20.
            result.x = (int)Math.Floor(1.0 * a.width * b.left + 0.5);
            result.y = (int)Math.Floor(1.0 * a.height * b.bottom + 0.5);
            result.width = (int)Math.Floor(1.0 * a.width * b.right + 0.5) - result.x;
            result.height = (int)Math.Floor(1.0 * a.height * b.top + 0.5) - result.y;
            // The scaled offsets are relative to a, so shifting by a's origin places the result in
            // a's coordinate space.
            result.Translate(a.x, a.y);
            return result;
        }

        // Update normalized boundaries
        public void UpdateBoundary(SageRectangle rect)
        {
            // Replaces the float bounds with rect's pixel extent, so after this call left..right
            // spans x to x + width rather than a 0..1 fraction.
            this.left = rect.x;
            this.right = rect.x + rect.width;
            this.bottom = rect.y;
            this.top = rect.y + rect.height;
        }

        public void UpdateBoundary()
        {
            this.left = this.x;
            this.right = this.x + this.width;
            this.bottom = this.y;
            this.top = this.y + this.height;
        }

        // Move origin of the rectangle
        public void MoveOrigin(SageRectangle rect)
        {
            // Shifts only the pixel origin by minus rect's position; the float bounds are left
            // unchanged.
            Translate(-rect.x, -rect.y);
        }

        // Scale rectangle
        public void Scale(float sx, float sy)
        {
            // Scales the float bounds only; the pixel fields are untouched.
            this.left *= sx;
            this.right *= sx;
            this.bottom *= sy;
            this.top *= sy;
        }

        // Translate rectangle
        public void Translate(SageRectangle rect)
        {
            Translate(rect.x, rect.y);
        }

        public void Translate(int x, int y)
        {
            this.x += x;
            this.y += y;
        }

        // Shrink both sides of the rect
        public void Shrink(float x, float y)
        {
            // Moves both edges inward on each axis: bounds 0..1 shrunk by 0.1 become 0.1..0.9, and
            // a shrink larger than half the span leaves left greater than right.
            this.left = this.left + x;
            this.right = this.right - x;
            this.bottom = this.bottom + y;
            this.top = this.top - y;
        }
        // Locate the corners of the rect
        public void Locate()
        {
            // Derives the pixel origin from the float bounds and the pixel size: left = 0.25,
            // right = 0.75 and width = 100 give x = Floor(0.25 * 100 / 0.5 + 0.5) = 50.
            this.x = (int)Math.Floor(this.left * this.width / (this.right - this.left) + 0.5);
            this.y = (int)Math.Floor(this.bottom * this.height / (this.top - this.bottom) + 0.5);
        }

        // Reverse normalization
        public void Normalize(float x, float y)
        {

            // Divide normalized value by the display resolution to get norm on a range 0-1
            if (x == 0 || y == 0)
            {
                throw new Exception("Can't divide by 0 : fail to normalize rect");
            }

            // x and y are the display resolution; left = 960 with x = 1920 becomes 0.5.
            this.left = this.left / x;
            this.right = this.right / x;
            this.bottom = this.bottom / y;
            this.top = this.top / y;
        }

        public void Normalize(SageRectangle rect)
        {

            float width, height;

            // Divide normalized value by the display resolution to get norm on a range 0-1
            if (rect.left == rect.right || rect.bottom == rect.top)
            {
                throw new Exception("Can't divide by 0 : fail to normalize rect");
            }
            // The scale comes from rect's float bounds, not its pixel width and height.
            width = rect.right - rect.left;
            height = rect.top - rect.bottom;

            this.MoveOrigin(rect);
            this.left /= width;
            this.right /= width;
            this.bottom /= height;
            this.top /= height;
        }

        // Does this rect overlaps with the comparison rect
        // com = overlapped rect
        public bool IsOverLap(SageRectangle rect, SageRectangle com)
        {
            // Because && short-circuits, com's vertical fields are written only when the
            // horizontal test passes, so on a miss com may hold a partial result.
            if (this.IsOverLapX(rect.x, rect.width, com) && this.IsOverLapY(rect.y, rect.height, com))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsOverLap(SageRectangle rect)
        {
            // A throwaway com is passed so that only the yes or no answer is kept.
            return this.IsOverLap(rect, new SageRectangle());
        }

        public bool IsOverLap(float l, float r, float b, float t, SageRectangle com)
        {
            if (this.IsOverLapX(l, r, com) && this.IsOverLapY(b, t, com))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsOverLapX(int x2, int w2, SageRectangle com)
        {
            bool result = false;
            // With this x = 0, width = 10 (right 9) and x2 = 5, w2 = 10 (right2 14), the spans
            // overlap, com.x = 5, minRight = 9 and com.width = 5.
            int right = this.x + this.width - 1, right2;
            right2 = x2 + w2 - 1;

            if (x2 <= right && right2 >= this.x)
            {
                // left corner = biggest left value
                com.x = Math.Max(x2, this.x);
                int minRight = Math.Min(right, right2);
                com.width = minRight - com.x + 1;
                result = true;
            }

            return result;
        }

        public bool IsOverLapX(float l, float r, SageRectangle com)
        {
            bool result = false;

            // Both ends are inclusive, so spans that only touch at one value still count as
            // overlapping.
            if (l <= right && r >= left)
            {
                com.left = Math.Max(l, this.left);
                com.right = Math.Min(r, this.right);
                result = true;
            }

            return result;
        }

        public bool IsOverLapY(int y2, int h2, SageRectangle com)
        {
            // Same inclusive span test as IsOverLapX, applied to y and height.
            int bottom = this.y + this.height - 1, bottom2;

            bottom2 = y2 + h2 - 1;

            if (y2 <= bottom && bottom2 >= this.y)
            {
                // bottom corner = biggest bottom value
                com.y = Math.Max(y2, this.y);
                int minBottom = Math.Min(bottom, bottom2);
                com.height = minBottom - com.y + 1;
                return true;
            }

            return false;
        }

        public bool IsOverLapY(float b, float t, SageRectangle com)
        {
            if (b <= this.top && t >= this.bottom)
            {
                com.bottom = Math.Max(b, this.bottom);
                com.top = Math.Min(t, this.top);
                return true;
            }

            return false;
        }

        public bool IsInRect(SageRectangle rect)
        {
            // Both calls overwrite the float bounds with pixel coordinates, discarding any
            // normalized values either rect held.
            this.UpdateBoundary();
            rect.UpdateBoundary();

            if ( (x <= rect.left) && (right >= rect.right) && (bottom <= rect.bottom) && (top >= rect.top) )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsInRect(float x, float y)
        {
            // With the bounds refreshed from pixels, the test includes x + width: for x = 0 and
            // width = 10 a point at 10 is inside, whereas IsOverLapX stops at 9.
            this.UpdateBoundary();

            if ((this.left <= x) && (this.right >= x) && (this.bottom <= y) && (this.top >= y))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// The class holds no unmanaged state, so both paths do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free managed resources and call Dispose on member variables
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
