/*
 * Draws one marker for each sampled vector into shared vertex and primitive containers. The marker
 * is a triangle turned to point along the vector, or a small diamond when the vector's scaled
 * length is near zero. The constructor registers one triangle-list primitive set with the
 * container, and each Render call appends vertices and indices to it, so one instance collects
 * every marker it renders. The colour comes from the palette at the vector length mapped through
 * the length range, which SetLengthRange must supply before Render is called.
 */
using System;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// Markers distribution algorithm uses some distribution primitive.
    /// This class implements a triangle primitive. 
    /// </summary>
    public class Vector2dTriangleMarker : IVector2dLengthMarker
    {
        protected IPalette palette;
        protected System.Drawing.Color borderColor;
        protected double size;
        protected Range lengthRange;

        protected PrimitiveArray primitives;
        protected Primitives markers;
        protected VertexArray<VertexTypes.PositionColor> vertices;
        protected Vector2d[] points;

        /// <summary>
        /// Target range for the palette parameter; vector lengths in lengthRange are scaled into it
        /// before the colour lookup.
        /// </summary>
        protected readonly Range colorRange = new Range(0, 1);

        /// <summary>
        /// Creates an instance of the triangle marker. This object can be reused
        /// by the distribution algorithm.
        /// </summary>
        /// <param name="primitives">Triangle marker primitive container.</param>
        /// <param name="vertices">Triangle marker vertices container.</param>
        /// <param name="size">Size of each marker.</param>
        /// <param name="p">Color palette of the marker.</param>
        /// <param name="border">Color of marker border.</param>
        public Vector2dTriangleMarker(PrimitiveArray primitives,
            VertexArray<VertexTypes.PositionColor> vertices, double size, IPalette p, System.Drawing.Color border)
        {
            this.size = size;

            this.palette = p;
            this.borderColor = border;
            this.primitives = primitives;
            this.vertices = vertices;
            // All markers from this instance go into this one triangle-list set. It is added to
            // the container at once, so later Render calls only append indices to it.
            markers = primitives.CreatePrimitives(PrimitiveType.TriangleList);
            primitives.AddPrimitives(markers);

            // Template triangle pointing along +x: the tip is at (s/2, 0) and the base sits at x =
            // -s/2, spanning s/3 in y. With s = 6 the points are (-3, -1), (3, 0) and (-3, 1).
            double s = this.size;
            this.points = new Vector2d[]{
                new Vector2d(-s/2, -s/6),
                new Vector2d(s/2, 0),
                new Vector2d(-s/2, s/6)
            };
        }

        /// <summary>
        /// Defaults to the red-green-blue palette and a black border colour.
        /// </summary>
        public Vector2dTriangleMarker(PrimitiveArray primitives,
            VertexArray<VertexTypes.PositionColor> vertices, double size)
            : this(primitives, vertices, size, LinearPalette.RedGreenBluePalette, System.Drawing.Color.Black)
        { }

        #region IVector2dMarker Members

        public IPalette Palette
        {
            get
            {
                return palette;
            }
            set
            {
                palette = value;
            }
        }

        /// <summary>
        /// Half the marker size plus one; size 2 gives 2.
        /// </summary>
        public double Width
        {
            get { return size / 2 + 1; }
        }

        public double Height
        {
            get { return size / 2 + 1; }
        }

        public void SetLengthRange(Range range)
        {
            lengthRange = range;
        }

        public void Render(double x, double y, Vector2d v)
        {
            double length = v.Length;
            // The length is mapped from lengthRange into [0, 1] for the palette lookup, so the
            // colour grows with the vector's magnitude.
            double val = this.lengthRange.Scale(length, colorRange);
            
            int c = palette.GetColor(val).ToArgb();
                        
            // Above the threshold, the template is rotated by the vector's direction and moved to
            // (x, y). For example, v = (0, 2) gives cos 0 and sin 1, so the tip (3, 0) of a size-6
            // template lands at (x, y + 3), pointing along v.
            if (val>0.00001)
            {
                double sin = v.y / length;
                double cos = v.x / length;
                double x0 =  points[0].x * cos - points[0].y * sin + x;
                double y0 =  points[0].x * sin + points[0].y * cos + y;
                double x1 =  points[1].x * cos - points[1].y * sin + x;
                double y1 =  points[1].x * sin + points[1].y * cos + y;
                double x2 =  points[2].x * cos - points[2].y * sin + x;
                double y2 =  points[2].x * sin + points[2].y * cos + y;

                int v1 = vertices.AddVertex(new VertexTypes.PositionColor((float)x0, (float)y0, 0, c));
                int v2 = vertices.AddVertex(new VertexTypes.PositionColor((float)x1, (float)y1, 0, c));
                int v3 = vertices.AddVertex(new VertexTypes.PositionColor((float)x2, (float)y2, 0, c));
                // One triangle made of three fresh vertices; markers never share vertices.
                markers.AddPrimitiveIndices(1, new int[] { v1, v2, v3 });
            }
            else
            {
                // Near-zero values get a diamond with half-diagonal size/3 around (x, y) instead
                // of a directed triangle. It is split into the triangles v1-v2-v3 and v1-v3-v4.
                int v1 = vertices.AddVertex(new VertexTypes.PositionColor(
                    (float)(x - size / 3), (float)y, 0, c));
                int v2 = vertices.AddVertex(new VertexTypes.PositionColor(
                    (float)x, (float)(y - size / 3), 0, c));
                int v3 = vertices.AddVertex(new VertexTypes.PositionColor(
                    (float)(x + size / 3), (float)y, 0, c));
                int v4 = vertices.AddVertex(new VertexTypes.PositionColor(
                    (float)x, (float)(y + size / 3), 0, c));

                markers.AddPrimitiveIndices(2, new int[] { v1, v2, v3, v1, v3, v4 });
            }
        }
        #endregion
    }
}
