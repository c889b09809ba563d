using System;
using System.Drawing;
using VisualEsse.DataEngine.Types;
using VisualEsse.DataEngine;
using System.Linq;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// This algorithm is designed for visualization of values of a scalar function
    /// defined by data in a uniform 2d grid. That is, unlike to more common representation as
    /// greyscale images, it represents the given scalar function by a colored heightmap.
    /// Most optimal data for this algorithm are stored in a uniform grid, 
    /// however non-uniform grids will work as well.
    /// Also, the algorithm has a palette, which may be transparent.
    /// </summary>
    public class ColorMapAlgorithm : IPaletteAlgorithm
    {
        protected IPalette palette;
        PaletteDescription paletteDescr = new PaletteDescription(new Range(-40, 30), PaletteDescription.PaletteType.RedGreenBlue);
        private int alpha;

        public event AlgorithmSettingsUpdated OnSettingsUpdate;
        public ColorMapAlgorithm()
        {
            SelectPalette();
            Opacity = 140;
        }

        /// <summary>
        /// Main function of the algorithm. Input is source data and output is some visualization geometry.
        /// Tness algorithm is for making 3d scene, so output geometry is constructed of vertices 
        /// with simple position and color fields.
        /// </summary>
        /// <param name="field">Source data.</param>
        /// <param name="result">Output geometry.</param>
        public virtual void Work(UniformScalarField2d field, CompositeGeometricObject result)
        {
            PrimitiveGeometricObject<VertexTypes.PositionColor> pg = result.CreatePrimitiveGeometricObject<VertexTypes.PositionColor>();
            VertexArray<VertexTypes.PositionColor> verts = pg.VertexArray;

            IScalarArray2d A = field.Data;
            double min, max;
            GetRange(A, out min, out max);

            
            double scalefactor = 1 / (max - min);

            IUniformGrid2d g = field.Grid;

            float z = 0;

            for (int i = 0; i < g.Width; i++)
            {
                float x = (float)g.X.Knots[i];
                for (int j = 0; j < g.Height; j++)
                {
                    int c = UpdateAlpha(this.palette.GetColor((A[i, j] - min) * scalefactor)).ToArgb();
                    VertexTypes.PositionColor v = new VertexTypes.PositionColor(x, (float)g.Y.Knots[j], z, c);
                    verts.AddVertex(v);
                }
            }

            {
                int first, last;
                first = g.Height;
                last = g.Height;
                
                for (int i = 1; i < g.Width; i++)
                {
                    first = last * i + 1;
                    Primitives p = pg.Primitives.CreatePrimitives(PrimitiveType.TriangleStrip);
                    p.AddPrimitiveIndices(2, new int[]{
                        first-last-1,
                        first-1,
                        first-last,
                        first
                    });
                    for (int j = 2; j < last; j++)
                    {
                        first++;
                        p.AddPrimitiveIndices(2, new int[] { first - last, first });
                    }

                    p.AlphaBlendingEnabled = true;

                    pg.Primitives.AddPrimitives(p);
                }
                
            }
            
            result.AddGeometricObject(pg);
        }

        /// <summary>
        /// The palette's range: the fixed one, or the data's own, which is kept and announced.
        /// </summary>
        protected void GetRange(IScalarArray2d A, out double min, out double max)
        {
            if (paletteDescr.minmaxType != PaletteDescription.MinMaxType.Automatic)
            {
                min = paletteDescr.range.Min;
                max = paletteDescr.range.Max;
            }
            else
            {
                ScalarArray2d.GetMaxMin(A,out max, out min);
                paletteDescr.range = new Range(min, max);
                if (OnSettingsUpdate != null) OnSettingsUpdate(this);
            }
        }

        private void SelectPalette()
        {
            if (paletteDescr.Opacity > 0)
                Opacity = paletteDescr.Opacity;

            switch (paletteDescr.type)
            {
                case PaletteDescription.PaletteType.BlackAndWhiteHoles:
                    palette = LinearPalette.BlackAndWhitePalette;
                    break;
                case PaletteDescription.PaletteType.BlackAndWhiteHolesTBorder:
                    palette = LinearPalette.TransparentBlackAndWhitePalette;
                    break;
                case PaletteDescription.PaletteType.RedGreenBlue:
                default:
                    palette = LinearPalette.RedGreenBluePalette;
                    break;
            }
        }

        private Color UpdateAlpha(Color color)
        {
            return Color.FromArgb(Math.Min(this.alpha, color.A), color.R, color.G, color.B);
        }

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.Description("Opacity level of the color map: 0 means full transparency, and 255 means full opacity.")]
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

        /// <summary>
        /// Current points color interpreter.
        /// 0 form the palette corresponds to lowerVal
        /// 1 from the palette corresponds to upperVal
        /// All values in-between are interpolated.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public PaletteDescription.PaletteType PaletteType
        {
            get { return paletteDescr.type; }
            set { paletteDescr.type = value;
            SelectPalette();
            if(OnSettingsUpdate!=null) OnSettingsUpdate(this);
            }
        }

        /// <summary>
        /// Values range for colors of the plot. Colors are interpolated 
        /// according to this range.
        /// </summary>
        public Range ValuesRange
        {
            get { return paletteDescr.range; }
            set { paletteDescr.range = value;
            if (OnSettingsUpdate != null) OnSettingsUpdate(this);
            }
        }

        public void Work(object data, CompositeGeometricObject geometry)
        {
            if (data is UniformScalarField2d)
                Work(data as UniformScalarField2d, geometry);
            else
                throw new Exception("ColorMap algorithm: wrong input data");
        }

        public override string ToString()
        {
            return "Color map";
        }
    }
}
