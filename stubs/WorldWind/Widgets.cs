/*
 * Plain stand-in for the globe viewer host: the in-scene widget interfaces, the text label and the
 * drawing helpers the plug-ins call. Drawing goes to the stand-in device, which draws nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace WorldWind.Widgets
{
    /// <summary>
    /// Declares the widget contracts the host window drives: IWidget gives placement and children,
    /// and each IInteractive handler returns true when it takes the event. WidgetCollection keeps
    /// widgets in a list with index 0 at the front, and BringToFront moves only a widget it already
    /// holds. TextLabel places itself at its ClientLocation plus its parent's absolute location.
    /// The Utilities helpers build screen-space vertices and hand them to the device, four as a
    /// two-triangle strip for a box.
    /// </summary>
    public interface IWidget
    {
        Point ClientLocation { get; set; }
        Size ClientSize { get; set; }
        Point AbsoluteLocation { get; }
        IWidget ParentWidget { get; set; }
        IWidgetCollection ChildWidgets { get; set; }
        bool Visible { get; set; }
        object Tag { get; set; }
        void Render(DrawArgs drawArgs);
    }

    public interface IWidgetCollection
    {
        int Count { get; }
        IWidget this[int index] { get; set; }
        void Add(IWidget widget);
        void RemoveAt(int index);
        void Clear();
        void BringToFront(IWidget widget);
    }

    public interface IInteractive
    {
        bool OnMouseDown(MouseEventArgs e);
        bool OnMouseUp(MouseEventArgs e);
        bool OnMouseMove(MouseEventArgs e);
        bool OnMouseWheel(MouseEventArgs e);
        bool OnMouseEnter(EventArgs e);
        bool OnMouseLeave(EventArgs e);
        bool OnKeyDown(KeyEventArgs e);
        bool OnKeyUp(KeyEventArgs e);
        bool OnKeyPress(KeyPressEventArgs e);
    }

    /// <summary>
    /// Widgets front first: the host window offers input to the first one first and draws it last.
    /// </summary>
    public class WidgetCollection : IWidgetCollection
    {
        private readonly List<IWidget> items = new List<IWidget>();

        public int Count
        {
            get { return items.Count; }
        }

        public IWidget this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public void Add(IWidget widget)
        {
            items.Add(widget);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public void Clear()
        {
            items.Clear();
        }

        public void BringToFront(IWidget widget)
        {
            if (items.Remove(widget))
                items.Insert(0, widget);
        }
    }

    /// <summary>
    /// A plain text widget: draws its text at its place and takes no input.
    /// </summary>
    public class TextLabel : IWidget
    {
        public TextLabel()
        {
            Visible = true;
        }

        public Point ClientLocation { get; set; }
        public Size ClientSize { get; set; }
        public IWidget ParentWidget { get; set; }
        public IWidgetCollection ChildWidgets { get; set; }
        public bool Visible { get; set; }
        public object Tag { get; set; }
        public string Text { get; set; }

        public Point AbsoluteLocation
        {
            get
            {
                Point p = ParentWidget == null ? Point.Empty : ParentWidget.AbsoluteLocation;
                return new Point(p.X + ClientLocation.X, p.Y + ClientLocation.Y);
            }
        }

        public void Render(DrawArgs drawArgs)
        {
            if (Visible)
                drawArgs.defaultDrawingFont.DrawText(null, Text, new Rectangle(AbsoluteLocation, ClientSize), DrawTextFormat.None, Color.White);
        }
    }

    public static class Utilities
    {
        public static void DrawBox(int x, int y, int width, int height, float z, int color, Device device)
        {
            CustomVertex.TransformedColored[] v = new CustomVertex.TransformedColored[4];
            v[0] = new CustomVertex.TransformedColored(x, y, z, 1, color);
            v[1] = new CustomVertex.TransformedColored(x, y + height, z, 1, color);
            v[2] = new CustomVertex.TransformedColored(x + width, y, z, 1, color);
            v[3] = new CustomVertex.TransformedColored(x + width, y + height, z, 1, color);
            device.VertexFormat = CustomVertex.TransformedColored.Format;
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, 2, v);
        }

        public static void DrawLine(Vector2[] points, int color, Device device)
        {
            CustomVertex.TransformedColored[] v = new CustomVertex.TransformedColored[points.Length];
            for (int i = 0; i < points.Length; i++)
                v[i] = new CustomVertex.TransformedColored(points[i].X, points[i].Y, 0.5f, 1, color);
            device.VertexFormat = CustomVertex.TransformedColored.Format;
            device.DrawUserPrimitives(PrimitiveType.LineStrip, v.Length - 1, v);
        }
    }
}
