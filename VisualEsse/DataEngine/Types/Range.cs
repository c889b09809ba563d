/*
 * Holds a numeric interval whose min is no larger than its max, and maps values linearly from one
 * interval onto another.
 */
using System;

namespace VisualEsse.DataEngine.Types
{
    public struct Range
    {
        public double min, max;
        public Range(double min, double max)
        {
            this.min = min;
            this.max = max;
            if (min > max)
                throw new System.ApplicationException("Range: min > max");
        }
        public double Min
        {
            get
            {
                return min;
            }
        }
        public double Max
        {
            get
            {
                return max;
            }
        }
        public bool IsEmpty
        {
            get
            {
                return min == max;
            }
        }
        public static Range Empty
        {
            get
            {
                return new Range(0, 0);
            }
        }
        /// <summary>
        /// Linear map: Range(0,10).Scale(5, Range(100,200)) gives 100 + 100*5/10 = 150; a
        /// zero-length source range divides by zero and yields an infinite or NaN double.
        /// </summary>
        public double Scale(double x, Range dst)
        {
            return dst.min + dst.Length * (x - min) / Length;
        }
        public double Length
        {
            get
            {
                return max - min;
            }
        }
        public double Center
        {
            get
            {
                return (min + max) / 2; 
            }
        }
        /// <summary>
        /// Widens symmetrically about the center: Range(0,10).Increase(4) becomes (-2,12).
        /// </summary>
        public void Increase(double delta)
        {
            min -= delta / 2;
            max += delta / 2;
        }
    }
}
