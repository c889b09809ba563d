/*
 * Keeps a child widget's edges at fixed distances from its parent's client area. The constructor
 * records the current left, top, right and bottom gaps. Apply later repositions or resizes the
 * target from those gaps and the parent's current size. When anchored on both sides of an axis the
 * target stretches; when anchored on one side it keeps its size and follows that edge.
 */
using System;
using System.Drawing;
using WorldWind.Widgets;
using System.Windows.Forms;

namespace VisualEsse.UI
{
    public class Anchor
    {
         protected IWidget target;
         protected IWidget parent;
         protected AnchorStyles style;
         protected Size minSize = new Size(20, 20);

         /// <summary>
         /// A null parent is refused, since every gap is measured against the parent's client size.
         /// </summary>
         public Anchor(IWidget target, IWidget parent, AnchorStyles style)
         {
             this.parent = parent;
             if (parent == null) {
                 throw new ArgumentException("Cannot create Anchor for root widget", "target");
             }

             this.target = target;
             this.style = style;
             AdjustDistances();
         }

         public AnchorStyles Style
         {
             get { return style; }
             set { style = value; }
         }

         private int top;
         public int Top { 
             get { return top; }
             set { top = value; } 
         }

         private int bottom;
         public int Bottom { 
             get { return bottom; }
             set { bottom = value; }
         }

         private int right;
         public int Right {
             get { return right; }
             set { right = value; }
         }

         private int left;
         public int Left { 
             get { return left; }
             set { left = value; }
         }

       public void Apply() {

            if (parent != null) {
                Point location = target.ClientLocation;
                Size size = target.ClientSize;
                Size canvasSize = parent.ClientSize;

                if ((style & AnchorStyles.Left) != 0) {
                    location.X = left;
                    if ((style & AnchorStyles.Right) != 0) {
                        // Stretching width: a parent of 300 with left 10 and right 20 gives 270. A
                        // negative result falls back to the 20-pixel minimum, while zero is kept.
                        int w = canvasSize.Width - right - left;
                        if (w < 0) {
                            w = minSize.Width;
                        }
                        size.Width = w;
                    }
                }
                else if ((style & AnchorStyles.Right) != 0) {
                        // Right-only: the size is kept and the left edge follows the parent's
                        // right side; for example, parent 300, width 50 and right 20 put X at 230.
                        location.X = canvasSize.Width - size.Width - right;
                }

                if ((style & AnchorStyles.Top) != 0) {
                    location.Y = top;
                    if ((style & AnchorStyles.Bottom) != 0) {
                        size.Height = canvasSize.Height - bottom - top;
                        if (size.Height < 0) {
                            size.Height = minSize.Height;
                        }
                    }
                }
                else if ((style & AnchorStyles.Bottom) != 0) {
                    location.Y = canvasSize.Height - size.Height - bottom;
                }

                target.ClientLocation = location;
                target.ClientSize = size;
            }
        }

            /// <summary>
            /// Call again after moving the target by hand, otherwise the next Apply snaps it back
            /// to the recorded gaps.
            /// </summary>
            public void AdjustDistances()
            {
                left = target.ClientLocation.X;
                top = target.ClientLocation.Y;
                right = parent.ClientSize.Width - target.ClientSize.Width - left;
                bottom = parent.ClientSize.Height - target.ClientSize.Height - top;
            }

        }
    }
