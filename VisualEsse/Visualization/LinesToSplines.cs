using System;
using System.Collections.Generic;
using System.Linq;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// This class contains some useful functions for splines calculations.
    /// For example, you can convert geometry given by polylines to splines.
    /// </summary>
    public class LinesToSplines
    {
        /// <summary>
        /// This function converts all polylines in the given geometry to thier approximations
        /// by the splines. The geometry is given as a collection of vertices. All lines must be 
        /// of PositionColor vertex type.
        /// </summary>
        /// <param name="go">Geometry with polylines.</param>
        /// <param name="scale">Level of increasing the number of vertices is controlled by this parameter.</param>
        public static void ConvertLinesToSplines_PositionColor(CompositeGeometricObject go, double scale)
        {
            foreach (PrimitiveGeometricObject<VertexTypes.PositionColor> pg in go.GetPrimitives<VertexTypes.PositionColor>())
            {
                int n = pg.Primitives.Count;
                List<Primitives> removablePrimitives = new List<Primitives>(n);
                for (int i = 0; i < n; i++)
                {
                    if (pg.Primitives[i].Type == PrimitiveType.LineStrip && pg.Primitives[i].NumberOfPrimitives > 2)
                    {
                        Primitives spline = pg.Primitives.CreatePrimitives(PrimitiveType.LineStrip);
                        ConvertStripLine_PositionColor(scale, pg.Primitives[i], spline, pg.VertexArray);
                        pg.Primitives.AddPrimitives(spline);
                        removablePrimitives.Add(pg.Primitives[i]);
                    }
                }
                for (int i = 0; i < removablePrimitives.Count; i++)
                {
                    pg.Primitives.RemovePrimitives(removablePrimitives[i]);
                }
            }
        }

        /// <summary>
        /// This function converts one particular polyline to its spline approximation.
        /// </summary>
        /// <param name="scale">Level of the spline approximation accuracy.</param>
        /// <param name="line">Input polyline.</param>
        /// <param name="spline">Output spline.</param>
        /// <param name="vertices">Vertices array of the polyline.</param>
        private static void ConvertStripLine_PositionColor(double scale, Primitives line,
            Primitives spline, VertexArray<VertexTypes.PositionColor> vertices)
        {
            int[] indices = line.Indices;
            int len = indices.Length;
            double[] x = new double[len];
            double[] y = new double[len];
            int color;

            double dist = 0;

            VertexTypes.PositionColor pc = vertices[indices[0]];
            x[0] = pc.X; y[0] = pc.Y;
            color = pc.color;
            for (int i = 1; i < len; i++)
            {
                pc = vertices[indices[i]];
                x[i] = pc.X; y[i] = pc.Y;

                dist += Math.Sqrt(Sqr(x[i] - x[i-1]) + Sqr(y[i] - y[i-1]));
            }

            Spline xs = new Spline(x);
            Spline ys = new Spline(y);

            int n = Math.Max(len, (int)(scale * dist));
            indices = new int[n];
            double p = 0;
            double dp = 1.0 / (n - 1);

            for (int i = 0; i < n-1; i++)
            {
                p = dp * i;
                pc = new VertexTypes.PositionColor();
                pc.X = (float)(xs[p]);
                pc.Y = (float)(ys[p]);
                pc.color = color;
                indices[i] = vertices.AddVertex(pc);
            }
            // ensures last point belongs to X-Spline domain
            pc = new VertexTypes.PositionColor();
            pc.X = (float)(xs[0.9999999]); 
            pc.Y = (float)(ys[0.9999999]);
            pc.color = color;
            indices[n-1] = vertices.AddVertex(pc);
            
            spline.AddPrimitiveIndices(n - 1, indices);
        }

        private static double Sqr(double x)
        {
            return x * x;
        }
    }
}
