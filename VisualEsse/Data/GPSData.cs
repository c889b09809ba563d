using System;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.Data
{
    /// <summary>
    /// A GPS track: the i-th point was passed at the i-th time.
    /// </summary>
    public class GPSData
    {
        public GeoPoint[] points;
        public DateTime[] times;

        public GPSData(GeoPoint[] points, DateTime[] times)
        {
            this.points = points;
            this.times = times;
        }

        public int Size
        {
            get { return points.Length; }
        }
    }
}
