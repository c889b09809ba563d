/*
 * Text widget that measures its string with the default drawing font once, caches the rectangle
 * and draws the text offset to its absolute location. Changing Text clears the cache, so the next
 * Render measures again. Mouse presses inside its area go to MouseDown subscribers, and left
 * double presses also go to MouseDoubleClick.
 */
using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace VisualEsse.UI
{
    public class Label : InteractiveWidgetBase
    {
        protected string text;
        /// <summary>
        /// Empty means the text still needs measuring.
        /// </summary>
        protected Rectangle textRect = Rectangle.Empty;

        public Label()
        {
            text = "";
        }
        public string Text
        {
            get { return text; }
            set { text = value; textRect = Rectangle.Empty; }
        }
        public override void Render( WorldWind.DrawArgs da )
        {
            if ( textRect.IsEmpty )
            {
                // Measuring happens even while the label is hidden, so the rectangle is ready once
                // it shows.
                textRect =
                    da.defaultDrawingFont.MeasureString( null, text, DrawTextFormat.None, foreColor );
            }
            if ( visible )
			{
                Rectangle outRect = textRect;
                // The measured rectangle starts at the origin, so it is moved to the widget's
                // absolute position before drawing.
                outRect.Offset( AbsoluteLocation );
                da.defaultDrawingFont.DrawText( null, text, outRect, DrawTextFormat.None, ForeColor );
			}
        }

        public override bool OnMouseDown( System.Windows.Forms.MouseEventArgs e )
        {
            if ( IsPointInClientArea( e.X, e.Y ) )
            {
                if ( MouseDownHandler != null )
                    MouseDownHandler( this, e );
                // The double-click handler runs after MouseDown handlers, and only for a left
                // button press with a click count of 2.
                if ( MouseDoubleClickHandler != null && e.Clicks == 2
                    && e.Button == System.Windows.Forms.MouseButtons.Left )
                    MouseDoubleClickHandler( this, e );
                // A press inside the label is consumed; one outside is left to the base class.
                return true;
            }
            return base.OnMouseDown( e );
        }

        private System.Windows.Forms.MouseEventHandler MouseDownHandler;
        private System.Windows.Forms.MouseEventHandler MouseDoubleClickHandler;

        public event System.Windows.Forms.MouseEventHandler MouseDown
        {
            add { MouseDownHandler += value; }
            remove { MouseDownHandler -= value; }
        }

        public event System.Windows.Forms.MouseEventHandler MouseDoubleClick
        {
            add { MouseDoubleClickHandler += value; }
            remove { MouseDoubleClickHandler -= value; }
        }
    }
}
