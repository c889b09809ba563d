using System;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// A text placed at a point of the geometry: X is the longitude and Y the latitude, in degrees.
    /// </summary>
    public class TextLabel
    {
        private double x;
        private double y;
        private string text;

        public TextLabel(double x, double y, string text)
        {
            this.x = x;
            this.y = y;
            this.text = text;
        }

        public double X
        {
            get { return x; }
        }

        public double Y
        {
            get { return y; }
        }

        public string Text
        {
            get { return text; }
        }
    }
}
