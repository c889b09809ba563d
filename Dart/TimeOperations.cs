/*
 * Operations registered under the name "hours" that turn an hour count into a TimeSpan: whole
 * hours for int, and fractional hours split down to rounded milliseconds for double.
 */
using System;
using Dart.Linq;

namespace Dart
{
    [OperationContainer]
    public static class TimeOperations
    {
        [OperationName("hours")]
        public static TimeSpan Hours(int h)
        {
            return new TimeSpan(h, 0, 0);
        }

        [OperationName("hours")]
        public static TimeSpan Hours(double h)
        {
            // Example: 2.25 gives 2 h, 15 min, 0 s, 0 ms. For -0.5, Floor gives -1 h plus 30 min,
            // which is -30 min.
            int hours = (int)Math.Floor(h);
            double mDouble = (h - hours) * 60;
            int minutes = (int)Math.Floor(mDouble);
            double sDouble = (mDouble - minutes) * 60;
            int seconds = (int)Math.Floor(sDouble);
            int milliseconds = (int)Math.Round((sDouble - seconds) * 1000);

            return new TimeSpan(0, hours, minutes, seconds, milliseconds);
        }
    }
}
