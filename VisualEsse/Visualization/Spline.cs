using System;
using System.Linq;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// This class is for a 1d spline generation based on the given control points.
    /// It is designed to be usable under any language, so it is not .NET-specific at all.
    /// The methods are taken mostly from the Numerical Recepies.
    /// </summary>
    public class Spline
    {
        double[] Points;
        double[,] a;
        int pointsLength = 0;

        /// <summary>
        /// Creates a cubic 1d spline given the control points. The boundary conditions are
        /// natural: the second derivative at the boundary points is equal to 0.
        /// </summary>
        /// <param name="points">Control points for the spine.</param>
        public Spline(double[] points)
        {
            Points = points;
            pointsLength = points.Length;
            a = new double[pointsLength - 1, 4];
            MakeCoeffs();
        }

        private void MakeCoeffs()
        {
            int n = pointsLength - 1;
            double[] c = new double[n - 1];
            double[] d = new double[n - 1];
            double temp;
            
            double f = 6.0 * n * n;

            // Two points have no inner point: the spline is the straight segment between them.
            if (n > 1)
            {
                c[0] = -1.0 / 4;
                d[0] = 1.0 / 4 * f * (Points[2] - 2 * Points[1] + Points[0]);
            }
            for (int i = 1; i < n - 1; i++)
            {
                temp = 4 + c[i - 1];
                c[i] = -1.0 / temp;
                d[i] = (f * (Points[i + 2] - 2 * Points[i + 1] + Points[i]) - d[i - 1]) / temp;
            }

            a[n-1, 2] = 0;
            for (int i = n - 1; (--i) >= 0; )
            {
                a[i, 2] = c[i] * a[i + 1, 2] + d[i];
            }

            double h = 1.0 / n;
            double hh = 1.0 / 6 * h * h;
            a[0, 3] = n * a[0, 2];
            a[0, 1] = 0.5 * h * a[0, 2] - hh * a[0, 3] + n * (Points[1] - Points[0]);
            a[0, 0] = Points[1];

            for (int i = 1; i < n; i++)
            {
                a[i, 3] = n * (a[i, 2] - a[i - 1, 2]);
                a[i, 1] = 0.5 * h * a[i, 2] - hh * a[i, 3] + n * (Points[i + 1] - Points[i]);
                a[i, 0] = Points[i + 1];
            }
        }

        /// <summary>
        /// Returns a value of the spline at a point of its internal parameterization.
        /// The parameter, that is p from this function, must be in [0 1] interval. Using this
        /// function, a client can divide the curve in any number of points.
        /// </summary>
        /// <param name="p">Spline parameter in [0 1] interval.</param>
        /// <returns></returns>
        public double this[double p]
        {
            get
            {
                if (p < 0 || p > 1)
                    throw new Exception("Wrong spline parameter");

                // p = 1 falls at the end of the last segment.
                int i = Math.Min((int)Math.Floor(p * (pointsLength - 1)), pointsLength - 2);
                double x = p - (double)(i + 1) / (pointsLength - 1);
                double b = x * x * 0.5;
                return a[i, 0] + a[i, 1] * x + a[i, 2] * b + a[i, 3] * b * x / 3.0;
            }
        }
    }
}
