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
    public class CloudMap : IPaletteAlgorithm
    {
        IPalette palette;
        PaletteDescription paletteDescr = new PaletteDescription(new Range(0, 100), PaletteDescription.PaletteType.BlackAndWhiteHoles);
        private int alpha = 200;

        /// <summary>
        /// Most vertices in one geometry, so that 16-bit indices stay positive.
        /// </summary>
        private const int MaxVertices = 32000;

        /// <summary>
        /// Noise features per degree.
        /// </summary>
        private const double NoiseFrequency = 0.5;

        public event AlgorithmSettingsUpdated OnSettingsUpdate;

        public CloudMap()
        {
            SelectPalette();
        }

        /// <summary>
        /// Builds the cloud layer as PositionColor triangle strips in the grid's coordinates.
        /// </summary>
        /// <param name="field">Source data.</param>
        /// <param name="result">Output geometry.</param>
        public void Work(UniformScalarField2d field, CompositeGeometricObject result)
        {
            IScalarArray2d A = field.Data;
            double min, max;
            if (paletteDescr.minmaxType != PaletteDescription.MinMaxType.Automatic)
            {
                min = paletteDescr.range.Min;
                max = paletteDescr.range.Max;
            }
            else
            {
                ScalarArray2d.GetMaxMin(A, out max, out min);
                paletteDescr.range = new Range(min, max);
                if (OnSettingsUpdate != null) OnSettingsUpdate(this);
            }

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
                    int a = (int)(Math.Min(alpha, (int)color.A) * density);
                    pg.VertexArray.AddVertex(new VertexTypes.PositionColor(x, y, 0, Color.FromArgb(a, color).ToArgb()));
                }
            }

            // One triangle strip per pair of neighbouring columns, as in the colour map.
            for (int i = 1; i < w; i++)
            {
                Primitives p = pg.Primitives.CreatePrimitives(PrimitiveType.TriangleStrip);
                short[] indices = new short[2 * h];
                for (int j = 0; j < h; j++)
                {
                    indices[2 * j] = (short)((i - 1) * h + j);
                    indices[2 * j + 1] = (short)(i * h + j);
                }
                p.AddPrimitiveIndices(2 * h - 2, indices);
                p.AlphaBlendingEnabled = true;
                pg.Primitives.AddPrimitives(p);
            }
            result.AddGeometricObject(pg);
        }

        private void SelectPalette()
        {
            if (paletteDescr.Opacity > 0)
                Opacity = paletteDescr.Opacity;

            switch (paletteDescr.type)
            {
                case PaletteDescription.PaletteType.RedGreenBlue:
                    palette = LinearPalette.RedGreenBluePalette;
                    break;
                case PaletteDescription.PaletteType.BlackAndWhiteHolesTBorder:
                    palette = LinearPalette.TransparentBlackAndWhitePalette;
                    break;
                case PaletteDescription.PaletteType.BlackAndWhiteHoles:
                default:
                    palette = LinearPalette.BlackAndWhitePalette;
                    break;
            }
        }

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.Description("Opacity of the densest clouds: 0 means full transparency, and 255 means full opacity.")]
        public int Opacity
        {
            get { return this.alpha; }
            set { this.alpha = value; }
        }

        [System.ComponentModel.Category("Settings")]
        [UI.DisplayMode(UI.DisplayModeAttribute.ControlType.Compound)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("Current min/max values used for palette initialization and its type.")]
        public PaletteDescription PaletteDescription
        {
            get { return paletteDescr; }
            set
            {
                paletteDescr = value;
                SelectPalette();
                if (OnSettingsUpdate != null) OnSettingsUpdate(this);
            }
        }

        public void Work(object data, CompositeGeometricObject geometry)
        {
            if (data is UniformScalarField2d)
                Work(data as UniformScalarField2d, geometry);
            else
                throw new Exception("CloudMap algorithm: wrong input data");
        }

        public override string ToString()
        {
            return "Clouds";
        }
    }
}
