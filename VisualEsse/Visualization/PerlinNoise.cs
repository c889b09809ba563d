/*
 * Produces repeatable 2D fractal noise. PerlinNoise2d sums octaves of InterpolatedNoise2d, which
 * blends four SmoothedNoise2d lattice values, each a weighted 3x3 neighbourhood of the integer
 * hash Noise2d. Each PerlinNoise2d call also adds to the shared static Total and Count.
 */
using System;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// This class can be used to calculate suitable Perling Noise to be used in fractal surfaces.
    /// Different algorithms with different composition of Perlin Noise are available
    /// </summary>
    public class PerlinNoise
    {
        /// <summary>
        /// Total divided by Count gives the mean of all PerlinNoise2d results so far; nothing here
        /// resets them.
        /// </summary>
        public static double Total=0.0;
        public static double Count=0.0;

        public static double Noise2d(int x, int y)
        {
            int n=x+y*57;
            n = (n << 13) ^ n;
            // The mask keeps 0 to 2^31-1, so the result lies in (-1, 1]: masked 0 gives 1.0.
            return (1.0 - ((n*(n*n*15731+789221) + 1376312589) & 0x7fffffff) / 1073741824.0);    
        }

        public static double SmoothedNoise2d(int x, int y)
        {
            // Weights sum to one (4/16 + 4/8 + 1/4), so smoothing keeps the same range.
            double corners = ( Noise2d(x-1, y-1)+Noise2d(x+1, y-1)+Noise2d(x-1, y+1)+Noise2d(x+1, y+1) ) / 16.0;
            double sides   = ( Noise2d(x-1, y)  +Noise2d(x+1, y)  +Noise2d(x, y-1)  +Noise2d(x, y+1) ) /  8.0;
            double center  =  Noise2d(x, y) / 4.0;
            return corners + sides + center;
        }

        public static double InterpolatedNoise2d(double x, double y)
        {
            // The cast truncates toward zero: x = -1.5 gives integer_X = -1 and fractional_X =
            // -0.5.
            int integer_X    = (int)(x);
            double fractional_X =  x - integer_X;

            int integer_Y    = (int)y;
            double fractional_Y = y - integer_Y;

            double v1 = SmoothedNoise2d(integer_X, integer_Y);
            double v2 = SmoothedNoise2d(integer_X + 1, integer_Y);
            double v3 = SmoothedNoise2d(integer_X, integer_Y + 1);
            double v4 = SmoothedNoise2d(integer_X + 1, integer_Y + 1);

            double i1 = Interpolate(v1 , v2 , fractional_X);
            double i2 = Interpolate(v3 , v4 , fractional_X);

            return Interpolate(i1 , i2 , fractional_Y);
        }

        public static double Interpolate(double a, double b, double x)
        {
            return a*(1.0-x) + b*x;
        }

        public static double PerlinNoise2d(double x, double y, double persistence, int octaves)
        {
            double result = 0;
            for(int i=0; i<octaves; i++)
            {
                // With persistence 0.5 and 3 octaves, frequencies are 1, 2, 4 and amplitudes 1,
                // 0.5, 0.25; zero octaves returns 0 but is still counted.
                double frequency = Math.Pow(2.0, i);
                double amplitude = Math.Pow(persistence, i);
                result = result + InterpolatedNoise2d(x * frequency, y * frequency) * amplitude;
            }
            Total+=result;
            Count++;
            return result;
        }
    }
}
