using System;
using System.Collections.Generic;
using System.Drawing;
using VisualEsse.DataEngine.Types;
using VisualEsse.DataEngine;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// This algorithm draws isolines of a scalar function defined by data in a uniform 2d grid.
    /// The levels are spread evenly inside the palette range, and each line is coloured by the
    /// palette at its level, smoothed by splines and labelled with its value.
    /// A knot whose value equals a level counts as lying above it.
    /// The palette and its settings are the colour map's.
    /// </summary>
    public class Isoline2dPlotter : ColorMapAlgorithm
    {
        /// <summary>
        /// Number of isolines spread over the palette range.
        /// </summary>
        private const int Levels = 10;

        /// <summary>
        /// Number of spline vertices per unit of line length (degrees).
        /// </summary>
        private const double SplineScale = 2;

        public Isoline2dPlotter()
        {
            Opacity = 255;
        }

        /// <summary>
        /// Builds the isolines of the field as PositionColor line strips in the grid's coordinates.
        /// </summary>
        /// <param name="field">Source data.</param>
        /// <param name="result">Output geometry.</param>
        public override void Work(UniformScalarField2d field, CompositeGeometricObject result)
        {
            IScalarArray2d A = field.Data;
            double min, max;
            GetRange(A, out min, out max);

            PrimitiveGeometricObject<VertexTypes.PositionColor> pg = result.CreatePrimitiveGeometricObject<VertexTypes.PositionColor>();
            IUniformGrid2d g = field.Grid;
            for (int k = 0; k < Levels; k++)
            {
                double level = min + (k + 1) * (max - min) / (Levels + 1);
                int c = Color.FromArgb(Math.Min(Opacity, 255), palette.GetColor((double)(k + 1) / (Levels + 1))).ToArgb();
                foreach (List<PointF> line in Trace(g, A, level))
                {
                    Primitives p = pg.Primitives.CreatePrimitives(PrimitiveType.LineStrip);
                    int[] indices = new int[line.Count];
                    for (int i = 0; i < line.Count; i++)
                        indices[i] = pg.VertexArray.AddVertex(new VertexTypes.PositionColor(line[i].X, line[i].Y, 0, c));
                    p.AddPrimitiveIndices(line.Count - 1, indices);
                    pg.Primitives.AddPrimitives(p);
                    PointF middle = line[line.Count / 2];
                    result.AddTextLabel(new TextLabel(middle.X, middle.Y, level.ToString("G4")));
                }
            }
            if (pg.Primitives.Count == 0)
                return;
            result.AddGeometricObject(pg);
            LinesToSplines.ConvertLinesToSplines_PositionColor(result, SplineScale);
        }

        /// <summary>
        /// Marching squares: the crossing points of the level on the cell edges, joined cell by
        /// cell into polylines (open lines first, then closed ones).
        /// </summary>
        private static List<List<PointF>> Trace(IUniformGrid2d g, IScalarArray2d A, double level)
        {
            int w = g.Width, h = g.Height;
            Dictionary<int, PointF> points = new Dictionary<int, PointF>();
            Dictionary<int, List<int>> links = new Dictionary<int, List<int>>();
            for (int i = 0; i + 1 < w; i++)
            {
                for (int j = 0; j + 1 < h; j++)
                {
                    // Edges: bottom, right, top, left; an edge id is 2 * knot + (0 along x, 1 along y).
                    int[] edges = { 2 * (i * h + j), 2 * ((i + 1) * h + j) + 1, 2 * (i * h + j + 1), 2 * (i * h + j) + 1 };
                    List<int> crossed = new List<int>(4);
                    foreach (int e in edges)
                        if (Crossing(g, A, e, level, points))
                            crossed.Add(e);
                    if (crossed.Count == 2)
                        Link(links, crossed[0], crossed[1]);
                    else if (crossed.Count == 4)
                    {
                        double center = (A[i, j] + A[i + 1, j] + A[i + 1, j + 1] + A[i, j + 1]) / 4;
                        if ((center >= level) == (A[i, j] >= level))
                        {
                            Link(links, edges[0], edges[1]);
                            Link(links, edges[2], edges[3]);
                        }
                        else
                        {
                            Link(links, edges[0], edges[3]);
                            Link(links, edges[1], edges[2]);
                        }
                    }
                }
            }

            List<List<PointF>> lines = new List<List<PointF>>();
            List<int> starts = new List<int>();
            foreach (KeyValuePair<int, List<int>> link in links)
                if (link.Value.Count == 1)
                    starts.Add(link.Key);
            starts.AddRange(links.Keys);
            foreach (int start in starts)
            {
                if (links[start].Count == 0)
                    continue;
                List<PointF> line = new List<PointF>();
                line.Add(points[start]);
                int current = start;
                while (links[current].Count > 0)
                {
                    int next = links[current][0];
                    links[current].Remove(next);
                    links[next].Remove(current);
                    line.Add(points[next]);
                    current = next;
                }
                lines.Add(line);
            }
            return lines;
        }

        private static bool Crossing(IUniformGrid2d g, IScalarArray2d A, int edge, double level, Dictionary<int, PointF> points)
        {
            if (points.ContainsKey(edge))
                return true;
            int knot = edge / 2, i = knot / g.Height, j = knot % g.Height;
            int i1 = edge % 2 == 0 ? i + 1 : i, j1 = edge % 2 == 0 ? j : j + 1;
            double a = A[i, j], b = A[i1, j1];
            if ((a >= level) == (b >= level))
                return false;
            double t = (level - a) / (b - a);
            points[edge] = new PointF(
                (float)(g.X.Knots[i] + t * (g.X.Knots[i1] - g.X.Knots[i])),
                (float)(g.Y.Knots[j] + t * (g.Y.Knots[j1] - g.Y.Knots[j])));
            return true;
        }

        private static void Link(Dictionary<int, List<int>> links, int a, int b)
        {
            if (!links.ContainsKey(a)) links[a] = new List<int>(2);
            if (!links.ContainsKey(b)) links[b] = new List<int>(2);
            links[a].Add(b);
            links[b].Add(a);
        }

        public override string ToString()
        {
            return "Isolines";
        }
    }
}
