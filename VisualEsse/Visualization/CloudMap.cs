using System;
using System.Drawing;
using VisualEsse.DataEngine.Types;
using VisualEsse.DataEngine;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// This algorithm draws a scalar function defined by data in a uniform 2d grid as a cloud
    /// layer. The grid is refined, the values are interpolated bilinearly, and each vertex gets the
    /// palette colour of its value with an opacity that grows with the value through the palette
    /// range, broken up by Perlin noise.
    /// </summary>
    public class CloudMap : ColorMapAlgorithm
    {
        /// <summary>
        /// Most vertices in one geometry, so that 16-bit indices stay positive.
        /// </summary>
        private const int MaxVertices = 32000;

        /// <summary>
        /// Noise features per degree.
        /// </summary>
        private const double NoiseFrequency = 0.5;

        public CloudMap()
        {
            PaletteDescription = new PaletteDescription(new Range(0, 100), PaletteDescription.PaletteType.BlackAndWhiteHoles);
        }

        /// <summary>
        /// Builds the cloud layer as PositionColor triangle strips in the grid's coordinates.
        /// </summary>
        /// <param name="field">Source data.</param>
        /// <param name="result">Output geometry.</param>
        public override void Work(UniformScalarField2d field, CompositeGeometricObject result)
        {
            IScalarArray2d A = field.Data;
            double min, max;
            GetRange(A, out min, out max);

            IUniformGrid2d g = field.Grid;
            int k = (int)Math.Max(1, Math.Min(4, Math.Sqrt((double)MaxVertices / (g.Width * g.Height))));
            int w = (g.Width - 1) * k + 1, h = (g.Height - 1) * k + 1;

            PrimitiveGeometricObject<VertexTypes.PositionColor> pg = result.CreatePrimitiveGeometricObject<VertexTypes.PositionColor>();
            for (int i = 0; i < w; i++)
            {
                int i0 = Math.Min(i / k, g.Width - 2);
                double u = (double)i / k - i0;
                float x = (float)(g.X.Knots[i0] + u * (g.X.Knots[i0 + 1] - g.X.Knots[i0]));
                for (int j = 0; j < h; j++)
                {
                    int j0 = Math.Min(j / k, g.Height - 2);
                    double v = (double)j / k - j0;
                    float y = (float)(g.Y.Knots[j0] + v * (g.Y.Knots[j0 + 1] - g.Y.Knots[j0]));
                    double value = A[i0, j0] * (1 - u) * (1 - v) + A[i0 + 1, j0] * u * (1 - v) +
                                   A[i0, j0 + 1] * (1 - u) * v + A[i0 + 1, j0 + 1] * u * v;
                    double t = Math.Max(0, Math.Min(1, (value - min) / (max - min)));
                    double noise = PerlinNoise.PerlinNoise2d(Math.Abs(x + 360) * NoiseFrequency, Math.Abs(y + 90) * NoiseFrequency, 0.5, 4);
                    double density = t * (0.875 + 0.125 * Math.Max(-1, Math.Min(1, noise)));
                    Color color = palette.GetColor(t);
                    int a = (int)(Math.Min(Opacity, (int)color.A) * density);
                    pg.VertexArray.AddVertex(new VertexTypes.PositionColor(x, y, 0, Color.FromArgb(a, color).ToArgb()));
                }
            }

            // One triangle strip per pair of neighbouring columns, as in the colour map.
            for (int i = 1; i < w; i++)
            {
                Primitives p = pg.Primitives.CreatePrimitives(PrimitiveType.TriangleStrip);
                int[] indices = new int[2 * h];
                for (int j = 0; j < h; j++)
                {
                    indices[2 * j] = (i - 1) * h + j;
                    indices[2 * j + 1] = i * h + j;
                }
                p.AddPrimitiveIndices(2 * h - 2, indices);
                p.AlphaBlendingEnabled = true;
                pg.Primitives.AddPrimitives(p);
            }
            result.AddGeometricObject(pg);
        }

        public override string ToString()
        {
            return "Clouds";
        }
    }
}
