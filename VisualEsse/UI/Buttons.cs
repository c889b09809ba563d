/*
 * Draws push buttons as a box of horizontal lines whose brightness follows an animated level, and
 * a text button that centres its label and trims it with an ellipsis to fit. The level rises
 * toward 0.5 while the pointer is over the button, jumps to 1 on a left click and eases back, and
 * decays to 0 after the pointer leaves; Checked pins it at 0.5. Each Render advances a WidgetTimer
 * and steps the level by the elapsed seconds, so the animation speed does not depend on frame
 * rate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using WorldWind;
using WorldWind.Widgets;

namespace VisualEsse.UI
{
    

    public class PushButtonBase : InteractiveWidgetBase, IDisposable
    {
        /// <summary>
        /// The grid colour is blended between this colour and activeGridColor by the active level,
        /// from white at alpha 50 at rest up to opaque white.
        /// </summary>
        protected Color inactiveGridColor = Color.FromArgb(50, 255, 255, 255);
        protected Color activeGridColor = Color.FromArgb(255, 255, 255, 255);
        protected Color borderColor = Color.FromArgb(255, 255, 255, 255);
        protected WidgetTimer timer = new WidgetTimer();
        protected const int MaxVertices = 256;
        protected bool drawBorder = true;
        /// <summary>
        /// One buffer reused for the border and the grid; its 256 entries cap one grid draw call at
        /// 128 lines.
        /// </summary>
        protected CustomVertex.TransformedColored[] vertices = new CustomVertex.TransformedColored[MaxVertices];
        /// <summary>
        /// Animation level: 0 at rest, up to 0.5 while hovered or checked, 1 right after a click.
        /// </summary>
        protected double active;
        protected bool mouseInside;

        protected bool isChecked;

        public override void Render(DrawArgs drawArgs)
        {
            // The timer and the level advance even while hidden because the visibility check comes
            // later, so a hidden button keeps easing toward rest.
            timer.Render();
            if (mouseInside)
            {
                // The level is above 0.5 only after a click; it falls at one unit per second until
                // it is at most 0.5, then the else branch raises it and clamps it at 0.5, where it
                // stays. At about 60 frames per second each step is about 0.017, so rising from 0
                // to 0.5 takes half a second.
                if (active > 0.5)
                {
                    active -= timer.FrameTime.TotalSeconds;
                    if (active < 0) active = 0;
                }
                else
                {
                    active += timer.FrameTime.TotalSeconds;
                    if (active > 0.5) active = 0.5;
                }
            }
            else
            {
                active -= timer.FrameTime.TotalSeconds;
                if (active < 0) active = 0;
            }

            // Checked overrides the animation on every frame.
            if (isChecked == true)
                active = 0.5;


            if (!Visible)
                return;

            // Depth testing is turned off and the vertex format is set to pre-transformed coloured
            // points, so the lines are placed in screen pixels whatever depth the scene left.
            drawArgs.device.RenderState.ZBufferEnable = false;
            drawArgs.device.VertexFormat = CustomVertex.TransformedColored.Format;
            drawArgs.device.TextureState[0].ColorOperation = TextureOperation.DisableDiffuse;

            

            System.Drawing.Point pt = AbsoluteLocation;

            int xStart = pt.X;
            int yStart = pt.Y;
            int width = this.size.Width;
            int height = this.size.Height;
            int lineColor = borderColor.ToArgb();

            // Corners go top-left, bottom-left, bottom-right, top-right, and vertex 4 repeats
            // vertex 0, so a line strip of four segments over five vertices closes the rectangle.
            if (drawBorder)
            {
                vertices[0].X = xStart;
                vertices[0].Y = yStart;
                vertices[0].Z = 0.0f;
                vertices[0].Color = lineColor;
                vertices[1].X = xStart;
                vertices[1].Y = yStart + height;
                vertices[1].Z = 0.0f;
                vertices[1].Color = lineColor;
                vertices[3].X = xStart + width;
                vertices[3].Y = yStart;
                vertices[3].Z = 0.0f;
                vertices[3].Color = lineColor;
                vertices[2].X = xStart + width;
                vertices[2].Y = yStart + height;
                vertices[2].Z = 0.0f;
                vertices[2].Color = lineColor;
                vertices[4] = vertices[0];
                drawArgs.device.DrawUserPrimitives(PrimitiveType.LineStrip, 4, vertices);
            }

            // Grid
            lineColor = GridColor.ToArgb();
            // One horizontal line every 2 pixels, inset by 1 pixel at each side; for height 24
            // that is rows 2 to 22, 11 lines and 22 vertices in one call. This reuses the border's
            // vertex slots after the border call has drawn them.
            int numVertices = 0;
            for (double y = 2; y < height; y += 2)
            {
                vertices[numVertices].X = (float)(xStart + 1);
                vertices[numVertices].Y = (float)(yStart + y);
                vertices[numVertices].Z = 0.0f;
                vertices[numVertices++].Color = lineColor;
                vertices[numVertices].X = (float)(xStart + width - 1);
                vertices[numVertices].Y = (float)(yStart + y);
                vertices[numVertices].Z = 0.0f;
                vertices[numVertices++].Color = lineColor;
                // Flushes when the buffer is full, after 128 lines, and starts over, so any button
                // height fits the fixed array.
                if (numVertices >= MaxVertices)
                {
                    drawArgs.device.DrawUserPrimitives(PrimitiveType.LineList, MaxVertices / 2, vertices);
                    numVertices = 0;
                }
            }
            if (numVertices > 0)
            {
                // numVertices is always even here because vertices are added in pairs, so every
                // line has both ends.
                drawArgs.device.DrawUserPrimitives(PrimitiveType.LineList, numVertices / 2, vertices);
            }
        }

        public bool Checked
        {
            get { return isChecked; }

            set
            {
                isChecked = value;
            }


        }


        public bool DrawBorders
        {
            get { return drawBorder; }
            set { drawBorder = value; }
        }

        /// <summary>
        /// Event - user clicks on the button.
        /// </summary>
        public event EventHandler Click;

        protected virtual void OnClick(EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        /// <summary>
        /// Claims any button press inside the area but raises Click only for the left button.
        /// </summary>
        public override bool OnMouseDown(MouseEventArgs e)
        {
            if (IsPointInClientArea(e.X, e.Y))
            {
                if (e.Button == MouseButtons.Left)
                {
                    active = 1;
                    OnClick(e);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// mouseInside is set here and in OnMouseLeave; CompositeWidget calls both from pointer
        /// movement.
        /// </summary>
        public override bool OnMouseEnter(EventArgs e)
        {
            mouseInside = true;
            return base.OnMouseEnter(e);
        }

        public override bool OnMouseLeave(EventArgs e)
        {
            mouseInside = false;
            return base.OnMouseLeave(e);
        }

        


        /// <summary>
        /// Linear blend per channel: level 0 gives the inactive colour, 1 the active one; at 0.5
        /// alpha is (int)(255 * 0.5 + 50 * 0.5) = 152.
        /// </summary>
        public Color GridColor
        {
            get
            {
                return Color.FromArgb(
                    (int)(activeGridColor.A * active + inactiveGridColor.A * (1 - active)),
                    (int)(activeGridColor.R * active + inactiveGridColor.R * (1 - active)),
                    (int)(activeGridColor.G * active + inactiveGridColor.G * (1 - active)),
                    (int)(activeGridColor.B * active + inactiveGridColor.B * (1 - active))
                );
            }
        }

        public virtual void Dispose()
        {


        }
    }

    public class TextButton : PushButtonBase
    {
        private string text;
        /// <summary>
        /// Text actually drawn, possibly shortened; it is recomputed only when sizeChanged is set
        /// by a new Text or ClientSize, so measuring happens only after such changes.
        /// </summary>
        private string out_text;
        private bool sizeChanged;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                out_text = value;
                sizeChanged = true;
            }

        }

        public override void Render(DrawArgs drawArgs)
        {
            base.Render(drawArgs);

            if(Visible == true)
            {

                System.Drawing.Point textLocation = AbsoluteLocation;


                if (sizeChanged)
                {
                    System.Drawing.Rectangle rect = drawArgs.defaultDrawingFont.MeasureString(null, text, DrawTextFormat.NoClip, ForeColor);

                    // Keeps 5 pixels of spare width. The loop removes characters from the end and
                    // adds "...", starting with two removed, and stops once the text fits or pos
                    // reaches the text length. Example: "Temperature" (11 characters) becomes
                    // "Temperatu...", then "Temperat...", and so on. A text of one character is
                    // drawn as it is.
                    if (rect.Width > (size.Width - 5) && text.Length > 1)
                    {
                        int pos = 1;
                        do
                        {
                            pos++;

                            out_text = text.Substring(0, text.Length - pos) + "...";
                            rect = drawArgs.defaultDrawingFont.MeasureString(null, out_text, DrawTextFormat.NoClip, ForeColor);

                        } while (rect.Width > (size.Width - 5) && pos < text.Length);
                    }

                    sizeChanged = false;
                }

              // Centred both ways in the button rectangle, using the full button size.
              drawArgs.defaultDrawingFont.DrawText(null, out_text,
                  new System.Drawing.Rectangle(textLocation.X, textLocation.Y, size.Width, size.Height),
                  DrawTextFormat.Center | DrawTextFormat.VerticalCenter,
                  ForeColor);

            }
        }

 
        /// <summary>
        /// Resizing marks the label for re-measuring on the next Render.
        /// </summary>
        public override Size ClientSize
        {
            get { return base.ClientSize; }
            set
            {
               
                base.ClientSize = value;
                sizeChanged = true;

            }
        }
    }
}
