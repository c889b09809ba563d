/*
 * Turns a vector field over a geographic grid into a regular lattice of coloured direction
 * markers. Work checks the input type and passes the grid and data to Plot. Plot fixes the colour
 * range (from the settings, or from the field's smallest and largest vector lengths) and picks the
 * lattice counts and spacing. It then builds a fresh triangle marker bound to the output geometry
 * and renders one marker per lattice point from a bilinearly interpolated vector. Plot reads the
 * palette description, so it must be set before Work.
 */
using System;
using System.Linq;
using VisualEsse.DataEngine.Types;
using VisualEsse.DataEngine;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// This algorithm is designed solely for visualization of vector fields defined 
    /// over a geo grid. The algorithm visualizes vector field by a set of markers,
    /// which are distributed consistently and put onto a surface.
    /// The markers could be different, and users can change current marker.
    /// </summary>
    public sealed class VectorMarkers : IPaletteAlgorithm
    {
        /// <summary>
        /// Rebuilt on every Plot with the current size and range.
        /// </summary>
        IVector2dLengthMarker marker;
        /// <summary>
        /// Computed in Plot from the lattice spacing before the marker is built.
        /// </summary>
        double markerSize = 1;
        /// <summary>
        /// Initial number of markers along a longer axis.
        /// </summary>
        int Markers = 50;
        /// <summary>
        /// Supplies the range mode, the fixed range and the palette type; in automatic mode Plot
        /// overwrites its range.
        /// </summary>
        PaletteDescription palette;

        public VectorMarkers()
        {
        }
        /// <summary>
        /// This function distributes markers over the given grid. The vertex type is fixed 
        /// to PositionColor here.
        /// </summary>
        /// <param name="grid">Geo grid used for field representation.</param>
        /// <param name="data">Vector field.</param>
        /// <param name="geometry">Resulting geometry.</param>
        private void Plot(GeoUniformGrid2d grid, IVector2dArray2d data, CompositeGeometricObject geometry)
        {
            PrimitiveGeometricObject<VertexTypes.PositionColor> pg = geometry.CreatePrimitiveGeometricObject<VertexTypes.PositionColor>();

            double min, max;
            if (palette.minmaxType != PaletteDescription.MinMaxType.Automatic)
            {
                min = palette.range.Min;
                max = palette.range.Max;
            }
            else
            {
                // Scans every vector length; the range found is stored back into the settings and
                // announced to listeners.
                min = double.MaxValue;
                max = double.MinValue;
                for (int i = 0; i < data.Width; i++)
                {
                    for (int j = 0; j < data.Height; j++)
                    {
                        if (data[i, j].Length < min)
                            min = data[i, j].Length;
                        if (data[i, j].Length > max)
                            max = data[i, j].Length;
                    }
                }
                palette.range = new Range(min, max);
                if (OnSettingsUpdate != null) OnSettingsUpdate(this);
            }

            GeoRect r = new GeoRect(grid.FirstPoint, grid.LastPoint);

            int ii, jj;
            // The shorter side gets Markers points and the longer side a proportionally larger
            // count, at least 1. For example, a region 10° wide and 20° high with Markers 50 gives
            // ii 50 and jj 100.
            if (r.HeightLatitude > r.WidthLongitude)
            {
                jj = Math.Max(1,  (int)Math.Round(Markers*r.HeightLatitude/r.WidthLongitude));
                ii = Markers;
            }
            else
            {
                ii = Math.Max(1, (int)Math.Round(Markers * r.WidthLongitude / r.HeightLatitude));
                jj = Markers;
            }

            // Dividing by count + 1 leaves a one-step margin at each edge, so the points sit at
            // steps 1 to count.
            double dx = r.WidthLongitude / (ii + 1);
            double dy = r.HeightLatitude / (jj + 1);

            // Using 85% of the smaller step keeps neighbouring markers apart.
            markerSize = Math.Min(0.85 * dx, 0.85*dy);

            // Must follow the markerSize assignment, since the marker is built with that size.
            SelectMarker(pg);

            double left = r.LowerLeft.Longitude;
            double bottom = r.LowerLeft.Latitude;
            double dl = grid.LongStep;
            double db = grid.LatStep;

            for (int i = 0; i < ii; i++)
            {
                double x1 = (i + 1) * dx;
                double x = left + x1;
                // Index of the grid cell containing the point, found from its offset from the left
                // edge and the longitude step; knots i1 and i1 + 1 bracket it.
                int i1 = (int)Math.Floor(x1/dl);
                double p0 = grid.Longitudes.Knots[i1];
                double p1 = grid.Longitudes.Knots[i1 + 1];

                for (int j = 0; j < jj; j++)
                {
                    double y1 = (j + 1) * dy;
                    double y = bottom + y1;
                    int j1 = (int)Math.Floor(y1 / db);
                    double q0 = grid.Latitudes.Knots[j1];
                    double q1 = grid.Latitudes.Knots[j1 + 1];

                    // Bilinear interpolation: first along longitude on the lower and upper knot
                    // rows, then along latitude between those two results.
                    Vector2d v0 = Interpolate(data[i1, j1], data[i1 + 1, j1], p0, p1, x);
                    Vector2d v1 = Interpolate(data[i1, j1 + 1], data[i1 + 1, j1 + 1], p0, p1, x);
                    Vector2d v = Interpolate(v0, v1, q0, q1, y);
                    marker.Render(x, y, v);
                }
            }
            geometry.AddGeometricObject(pg);
        }

        /// <summary>
        /// Linear interpolation giving a at p0 and b at p1. Per component, a = 1, b = 3, p0 = 0, p1
        /// = 2 and p = 0.5 give 1.5.
        /// </summary>
        private Vector2d Interpolate(Vector2d a, Vector2d b, double p0, double p1, double p)
        {
            return ((b - a) / (p1 - p0)) * (p - p0) + a;
        }

        /// <summary>
        /// Creates new instance of the current marker.
        /// </summary>
        /// <param name="pg">VertexTypes.PositionColor geometry, where markers will be placed.</param>
        private void SelectMarker(PrimitiveGeometricObject<VertexTypes.PositionColor> pg)
        {
            // Bound to pg's containers, so every Render call adds to the geometry that Plot
            // appends at the end.
            marker = new Vector2dTriangleMarker(pg.Primitives, pg.VertexArray, markerSize);
            marker.SetLengthRange(palette.range);

            // Unknown types fall back to red-green-blue, the same palette RedGreenBlue selects.
            switch (palette.type)
            {
                case PaletteDescription.PaletteType.RedGreenBlue:
                    marker.Palette = LinearPalette.RedGreenBluePalette;
                    break;
                case PaletteDescription.PaletteType.BlackAndWhiteHoles:
                    marker.Palette = LinearPalette.BlackAndWhitePalette;
                    break;
                case PaletteDescription.PaletteType.BlackAndWhiteHolesTBorder:
                    marker.Palette = LinearPalette.TransparentBlackAndWhitePalette;
                    break;
                default:
                    marker.Palette = LinearPalette.RedGreenBluePalette;
                    break;
            }
        }
        #region Implementation of VisualEsse.Visualization.IPaletteAlgorithm

        /// <summary>
        /// Any input other than a GeoUniformVector2dField2d, null included, raises an exception.
        /// </summary>
        public void Work(object data, CompositeGeometricObject geometry)
        {
            GeoUniformVector2dField2d field = data as GeoUniformVector2dField2d;
            if (field == null)
                throw new Exception("VectorMarkers algorithm: wrong input data");
            Plot(field.GeoGrid, field.Data, geometry);
        }

        public event AlgorithmSettingsUpdated OnSettingsUpdate;

        [System.ComponentModel.Description("Palette settings.")]
        [System.ComponentModel.Category("Settings")]
        [UI.DisplayMode(UI.DisplayModeAttribute.ControlType.Compound)]
        [System.ComponentModel.Browsable(false)]
        public PaletteDescription PaletteDescription
        {
            get { return palette; }
            // The new settings are only stored and announced here; they take effect at the next
            // Plot, which rebuilds the marker.
            set { palette = value;
            if (OnSettingsUpdate != null) OnSettingsUpdate(this);
            }
        }
        #endregion
    }
}
