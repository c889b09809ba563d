/*
 * Plain stand-in for the globe viewer host: the main window. A WorldWindow control runs a
 * timer-driven frame loop over the world's layers and the root widget's children, routes mouse
 * and keys in window coordinates to the widgets, and holds the Tools menu bar; the main form adds
 * a layer list whose right-click menu each layer builds. It draws nothing of the globe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using WorldWind.Camera;
using WorldWind.PluginEngine;
using WorldWind.Renderable;
using WorldWind.Widgets;
using Font = Microsoft.DirectX.Direct3D.Font;

namespace WorldWind
{
    /// <summary>
    /// What a layer or widget gets each frame.
    /// </summary>
    public class DrawArgs
    {
        public static IWidget RootWidget;
        public static Point LastMousePosition;
        internal static Device CurrentDevice;

        public Device device;
        public Font defaultDrawingFont;
        public Font toolbarFont;
        public CameraBase WorldCamera;
        public World CurrentWorld;

        internal DrawArgs(Device device, World world)
        {
            this.device = CurrentDevice = device;
            CurrentWorld = world;
            WorldCamera = new CameraBase(world.EquatorialRadius);
            defaultDrawingFont = new Font(device, new System.Drawing.Font("Tahoma", 10));
            toolbarFont = new Font(device, new System.Drawing.Font("Tahoma", 8));
        }
    }

    /// <summary>
    /// The Tools bar at the top of the world window.
    /// </summary>
    public class MenuBar : ToolStrip
    {
        public void AddToolsMenuButton(WorldWind.Menu.WindowsControlMenuButton button)
        {
            Items.Add(button);
        }

        public void RemoveToolsMenuButton(WorldWind.Menu.WindowsControlMenuButton button)
        {
            Items.Remove(button);
        }
    }

    /// <summary>
    /// The window's widget root: its size is the window's, its children are the in-scene panels.
    /// </summary>
    internal class RootWidget : IWidget
    {
        private readonly Control window;

        public RootWidget(Control window)
        {
            this.window = window;
            ChildWidgets = new WidgetCollection();
            Visible = true;
        }

        public Point ClientLocation { get { return Point.Empty; } set { } }
        public Size ClientSize { get { return window.ClientSize; } set { } }
        public Point AbsoluteLocation { get { return Point.Empty; } }
        public IWidget ParentWidget { get { return null; } set { } }
        public IWidgetCollection ChildWidgets { get; set; }
        public bool Visible { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// Children front first, each with this as its parent.
        /// </summary>
        public IWidget[] Children()
        {
            IWidget[] c = new IWidget[ChildWidgets.Count];
            for (int i = 0; i < c.Length; i++)
                (c[i] = ChildWidgets[i]).ParentWidget = this;
            return c;
        }

        /// <summary>
        /// Draws the front child last, on top.
        /// </summary>
        public void Render(DrawArgs drawArgs)
        {
            foreach (IWidget w in Children().Reverse())
                w.Render(drawArgs);
        }
    }

    /// <summary>
    /// The globe view: frame loop, input routing and the Tools menu bar.
    /// </summary>
    public class WorldWindow : Control
    {
        private readonly Timer timer = new Timer();
        private readonly RootWidget root;
        private readonly DrawArgs drawArgs;
        private Point prevMouse = new Point(-1, -1), dragStart;
        private bool dragging;

        public WorldWindow()
        {
            CurrentWorld = new World("Earth");
            drawArgs = new DrawArgs(new Device(), CurrentWorld);
            DrawArgs.RootWidget = root = new RootWidget(this);
            MenuBar = new MenuBar { Dock = DockStyle.Top };
            Controls.Add(MenuBar);
            BackColor = Color.Black;
            timer.Interval = 40;
            timer.Tick += delegate { RenderFrame(); };
            timer.Start();
        }

        public World CurrentWorld { get; private set; }
        public MenuBar MenuBar { get; private set; }

        /// <summary>
        /// One frame: the layers that are on, by priority, then the widgets on top.
        /// </summary>
        private void RenderFrame()
        {
            drawArgs.WorldCamera.Viewport = ClientSize;
            drawArgs.WorldCamera.Update();
            foreach (RenderableObject ro in CurrentWorld.RenderableObjects.ToArray().OrderBy(r => (int)r.RenderPriority))
            {
                try
                {
                    if (!ro.IsOn)
                        continue;
                    if (!ro.Initialized)
                        ro.Initialize(drawArgs);
                    ro.Update(drawArgs);
                    ro.Render(drawArgs);
                }
                catch (Exception x)
                {
                    Trace.WriteLine(string.Format("Layer {0}: {1}", ro.Name, x.Message));
                }
            }
            try
            {
                root.Render(drawArgs);
            }
            catch (Exception x)
            {
                Trace.WriteLine("Widgets: " + x.Message);
            }
        }

        /// <summary>
        /// Offers an event to the interactive children, front first, until one takes it.
        /// </summary>
        private bool Route(Func<IInteractive, bool> handler)
        {
            IWidget[] c = root.Children();
            for (int i = 0; i < c.Length; i++)
                if (c[i].Visible && c[i] is IInteractive && handler((IInteractive)c[i]))
                    return true;
            return false;
        }

        private static bool Inside(IWidget w, Point p)
        {
            return new Rectangle(w.AbsoluteLocation, w.ClientSize).Contains(p);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            DrawArgs.LastMousePosition = e.Location;
            dragging = !Route(w => w.OnMouseDown(e));
            dragStart = e.Location;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            DrawArgs.LastMousePosition = e.Location;
            dragging = false;
            Route(w => w.OnMouseUp(e));
        }

        /// <summary>
        /// Gives enter and leave to children the pointer crossed, then the move; a drag that no
        /// widget took turns the camera.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            DrawArgs.LastMousePosition = e.Location;
            foreach (IWidget w in root.Children())
            {
                IInteractive i = w as IInteractive;
                if (i == null)
                    continue;
                bool was = Inside(w, prevMouse), now = Inside(w, e.Location);
                if (was && !now)
                    i.OnMouseLeave(e);
                else if (!was && now)
                    i.OnMouseEnter(e);
            }
            prevMouse = e.Location;
            if (!Route(w => w.OnMouseMove(e)) && dragging)
            {
                CameraBase cam = drawArgs.WorldCamera;
                double scale = cam.ViewRange.Degrees / Math.Max(1, Height);
                cam.Latitude = Angle.FromDegrees(Math.Max(-89, Math.Min(89, cam.Latitude.Degrees + (e.Y - dragStart.Y) * scale)));
                cam.Longitude = Angle.FromDegrees(cam.Longitude.Degrees - (e.X - dragStart.X) * scale);
                dragStart = e.Location;
            }
        }

        /// <summary>
        /// A wheel notch that no widget took moves the camera by a tenth of its altitude.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!Route(w => w.OnMouseWheel(e)))
                drawArgs.WorldCamera.Altitude = Math.Max(1000, drawArgs.WorldCamera.Altitude * (1 - 0.1 * e.Delta / 120));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            e.Handled = Route(w => w.OnKeyDown(e));
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            e.Handled = Route(w => w.OnKeyUp(e));
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            e.Handled = Route(w => w.OnKeyPress(e));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The main form: the world window and the layer list. Loaded plug-ins are unloaded, last
    /// first, when it closes.
    /// </summary>
    public class MainApplication : Form
    {
        public static string[] CmdArgs = new string[0];

        private readonly CheckedListBox layers = new CheckedListBox { Dock = DockStyle.Left, Width = 180, CheckOnClick = true };
        private readonly List<Plugin> plugins = new List<Plugin>();

        public MainApplication()
        {
            Text = "Globe";
            ClientSize = new Size(1024, 700);
            WorldWindow = new WorldWindow { Dock = DockStyle.Fill };
            Controls.Add(WorldWindow);
            Controls.Add(layers);
            layers.DisplayMember = "Name";
            layers.ItemCheck += OnLayerCheck;
            layers.MouseUp += OnLayersMouseUp;
            WorldWindow.CurrentWorld.RenderableObjects.Changed += delegate
            {
                if (layers.IsHandleCreated && layers.InvokeRequired)
                    layers.BeginInvoke(new MethodInvoker(FillLayers));
                else
                    FillLayers();
            };
        }

        public WorldWindow WorldWindow { get; private set; }

        /// <summary>
        /// Hands the plug-in this host and its folder, then loads it.
        /// </summary>
        public void LoadPlugin(Plugin plugin, string pluginDirectory)
        {
            plugin.m_Application = this;
            plugin.PluginDirectory = pluginDirectory;
            plugin.Load();
            plugins.Add(plugin);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            for (int i = plugins.Count - 1; i >= 0; i--)
                plugins[i].Unload();
            plugins.Clear();
            base.OnFormClosing(e);
        }

        private void FillLayers()
        {
            layers.ItemCheck -= OnLayerCheck;
            layers.Items.Clear();
            foreach (RenderableObject ro in WorldWindow.CurrentWorld.RenderableObjects.ToArray())
                layers.Items.Add(ro, ro.IsOn);
            layers.ItemCheck += OnLayerCheck;
        }

        private void OnLayerCheck(object sender, ItemCheckEventArgs e)
        {
            ((RenderableObject)layers.Items[e.Index]).IsOn = e.NewValue == CheckState.Checked;
        }

        private void OnLayersMouseUp(object sender, MouseEventArgs e)
        {
            int i = layers.IndexFromPoint(e.Location);
            if (e.Button != MouseButtons.Right || i < 0)
                return;
            ContextMenu menu = new ContextMenu();
            ((RenderableObject)layers.Items[i]).BuildContextMenu(menu);
            menu.Show(layers, e.Location);
        }
    }
}
