/*
 * Makes parts of a picture widget clickable. Each ImageRegion holds a rectangle in fractions of
 * the widget's size, scales it to screen pixels on each mouse press, and raises Click for a left
 * press inside it. ImageMap offers each press to its regions in list order and falls back to the
 * base picture box when none claims it.
 */
using System;
using System.Collections.Generic;
using WorldWind.Widgets;
using System.Drawing;
using System.Windows.Forms;

namespace VisualEsse.UI
{
    public class ImageRegion
    {
        public ImageRegion(RectangleF rect)
        {
            this.rect = rect;
        }

        protected RectangleF rect;

        public RectangleF Rectangle
        {
            get { return rect; }
            set { rect = value; }
        }

        public Rectangle GetAbsoluteRectangle(IWidget widget)
        {
            Point point = widget.AbsoluteLocation;

            // Fractions scale by the client size: a region at left 0.5 and width 0.25 on a
            // 200-pixel-wide widget at X 40 starts at X 140 and is 50 pixels wide.
            return new Rectangle(
                point.X + (int)(rect.Left * widget.ClientSize.Width),
                widget.AbsoluteLocation.Y + (int)(rect.Top * widget.ClientSize.Height),
                (int)(rect.Width * widget.ClientSize.Width),
                (int)(rect.Height * widget.ClientSize.Height));
        }

        /// <summary>
        /// The add and remove accessors lock the instance while the handler list changes.
        /// </summary>
        private ImageRegionClickHandler ClickEvent;
        public event ImageRegionClickHandler Click
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                ClickEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                ClickEvent -= value;
            }
        }

        public bool OnMouseDown(IWidget widget, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Rectangle rect = GetAbsoluteRectangle(widget);
                if (rect.Contains(new Point(e.X, e.Y)))
                {
                    if (ClickEvent != null)
                    {
                        ClickEvent(widget, new EventArgs());
                    }
                    // Returns true for a hit even with no handlers, so the press is consumed and
                    // later regions are not tried.
                    return true;
                }
            }

            return false;
        }
    }

    public class ImageMap : SimplePictureBox
    {
        protected List<ImageRegion> regions = new List<ImageRegion>();
        public List<ImageRegion> Regions
        {
            get { return regions; }
        }

        public override bool OnMouseDown(MouseEventArgs e)
        {
            foreach (ImageRegion region in regions)
            {
                if (region.OnMouseDown(this, e))
                {
                    return true;
                }
            }

            return base.OnMouseDown(e);
        }
    }
}
