/*
 * Base widgets for a scene overlay. WidgetBase keeps a location relative to its parent, a size,
 * colours, visibility and a child collection, and InteractiveWidgetBase adds hit testing and input
 * handlers that do nothing. Absolute positions come from walking up the parent chain, and hit
 * testing builds its rectangle from that position and the client size, so a widget's parent must
 * be set before its hits are tested in window coordinates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WorldWind;
using WorldWind.Widgets;

namespace VisualEsse.UI
{
    /// <summary>
    /// Common ancestor of the in-scene widgets: position relative to the parent, size, colours
    /// and visibility. Setting ClientSize raises Resize.
    /// </summary>
    public class WidgetBase : IWidget
    {
        protected Point location;
        protected Size size;
        protected bool visible = true;
        protected bool enabled = true;
        protected Color foreColor = Color.White;
        /// <summary>
        /// Dark grey at alpha 170 of 255, so partly transparent.
        /// </summary>
        protected Color backgroundColor = Color.FromArgb(170, 40, 40, 40);
        private IWidget parentWidget;
        /// <summary>
        /// Each widget starts with its own empty collection; setting ParentWidget does not add the
        /// widget to this or to its parent's collection.
        /// </summary>
        private IWidgetCollection childWidgets = new WidgetCollection();

        public event EventHandler Resize;

        public virtual Point ClientLocation
        {
            get { return location; }
            set { location = value; }
        }

        public virtual Size ClientSize
        {
            get { return size; }
            set
            {
                size = value;
                // Raised on every assignment, even when the new size equals the old one;
                // ClientLocation raises nothing.
                if (Resize != null)
                    Resize(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Position in window coordinates: the parent's plus ClientLocation.
        /// </summary>
        public Point AbsoluteLocation
        {
            get
            {
                if (parentWidget == null)
                    return location;
                // Recurses up the chain: with a parent at (10, 20) that has no parent of its own
                // and a location of (5, 5), this returns (15, 25).
                Point p = parentWidget.AbsoluteLocation;
                return new Point(p.X + location.X, p.Y + location.Y);
            }
        }

        public IWidget ParentWidget
        {
            get { return parentWidget; }
            set { parentWidget = value; }
        }

        public virtual IWidgetCollection ChildWidgets
        {
            get { return childWidgets; }
            set { childWidgets = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public object Tag { get; set; }

        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }

        public virtual void Render(DrawArgs drawArgs)
        {
        }
    }

    /// <summary>
    /// A widget that takes mouse and key input; the handlers take nothing here.
    /// </summary>
    public class InteractiveWidgetBase : WidgetBase, IInteractive
    {
        public bool IsPointInClientArea(int x, int y)
        {
            return IsPointInClientArea(this, x, y);
        }

        /// <summary>
        /// Whether a window point lies in the widget's absolute rectangle.
        /// </summary>
        public bool IsPointInClientArea(IWidget widget, int x, int y)
        {
            // Rectangle.Contains includes the left and top edges but not the right and bottom, so
            // at (10, 10) with size 20 by 20, x from 10 to 29 hits.
            return new Rectangle(widget.AbsoluteLocation, widget.ClientSize).Contains(x, y);
        }

        /// <summary>
        /// Each handler returns false without acting.
        /// </summary>
        public virtual bool OnMouseDown(MouseEventArgs e) { return false; }
        public virtual bool OnMouseUp(MouseEventArgs e) { return false; }
        public virtual bool OnMouseMove(MouseEventArgs e) { return false; }
        public virtual bool OnMouseWheel(MouseEventArgs e) { return false; }
        public virtual bool OnMouseEnter(EventArgs e) { return false; }
        public virtual bool OnMouseLeave(EventArgs e) { return false; }
        public virtual bool OnKeyDown(KeyEventArgs e) { return false; }
        public virtual bool OnKeyUp(KeyEventArgs e) { return false; }
        public virtual bool OnKeyPress(KeyPressEventArgs e) { return false; }
        public virtual bool OnDoubleClick(MouseEventArgs e) { return false; }
    }
}
