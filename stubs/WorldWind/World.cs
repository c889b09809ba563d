/*
 * Plain stand-in for the globe viewer host: the world, camera, layers, plug-in base and helpers
 * the plug-ins call. The world is a sphere with flat terrain; the camera looks straight down at the
 * earth's centre from its latitude, longitude and altitude. It is not a globe renderer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using WorldWind.Camera;
using WorldWind.Renderable;

namespace WorldWind
{
    public struct Point3d
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct Angle
    {
        public double Radians;

        public double Degrees
        {
            get { return Radians * 180 / Math.PI; }
            set { Radians = value * Math.PI / 180; }
        }

        public static Angle FromDegrees(double degrees)
        {
            return new Angle { Radians = degrees * Math.PI / 180 };
        }
    }

    public static class MathEngine
    {
        /// <summary>
        /// Earth-centred coordinates of a point given in degrees: Z to the north pole, X to (0, 0).
        /// </summary>
        public static Vector3 SphericalToCartesian(double latitude, double longitude, double radius)
        {
            double lat = latitude * Math.PI / 180, lon = longitude * Math.PI / 180;
            return new Vector3((float)(radius * Math.Cos(lat) * Math.Cos(lon)),
                (float)(radius * Math.Cos(lat) * Math.Sin(lon)), (float)(radius * Math.Sin(lat)));
        }
    }

    public static class ImageHelper
    {
        public static Texture LoadTexture(string path)
        {
            return TextureLoader.FromFile(DrawArgs.CurrentDevice, path, 0, 0, 1, 0, Format.Unknown,
                Pool.Managed, Filter.Box, Filter.Box, 0);
        }
    }

    /// <summary>
    /// The eight corners of a lat/lon box between two radii.
    /// </summary>
    public class BoundingBox
    {
        internal readonly Vector3[] Corners = new Vector3[8];

        public BoundingBox(float south, float north, float west, float east, float radius1, float radius2)
        {
            int i = 0;
            foreach (float r in new float[] { radius1, radius2 })
                foreach (float lat in new float[] { south, north })
                    foreach (float lon in new float[] { west, east })
                        Corners[i++] = MathEngine.SphericalToCartesian(lat, lon, r);
        }
    }

    public class TerrainAccessor
    {
        /// <summary>
        /// Flat terrain: no elevation data.
        /// </summary>
        public virtual double GetElevationAt(double latitude, double longitude, double samplesPerDegree)
        {
            return 0;
        }
    }

    public class WorldSettings
    {
        public float VerticalExaggeration = 1;
        public bool ShowToolbar { get; set; }
        public bool ShowPosition { get; set; }
        public bool ShowCrosshairs { get; set; }
    }

    /// <summary>
    /// The world's layers; the host window lists them and renders a snapshot each frame.
    /// </summary>
    public class RenderableObjectList
    {
        private readonly List<RenderableObject> items = new List<RenderableObject>();

        internal event EventHandler Changed;

        public void Add(RenderableObject ro)
        {
            lock (items)
                items.Add(ro);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Remove(RenderableObject ro)
        {
            lock (items)
                items.Remove(ro);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        internal RenderableObject[] ToArray()
        {
            lock (items)
                return items.ToArray();
        }
    }

    public class World
    {
        public static WorldSettings Settings = new WorldSettings();

        public readonly RenderableObjectList RenderableObjects = new RenderableObjectList();
        public readonly TerrainAccessor TerrainAccessor = new TerrainAccessor();

        public World(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public double EquatorialRadius
        {
            get { return 6378137.0; }
        }
    }
}

namespace WorldWind.Camera
{
    /// <summary>
    /// A camera above (Latitude, Longitude) at Altitude looking at the earth's centre, north up.
    /// ReferenceCenter is the camera position; Project takes coordinates relative to it.
    /// </summary>
    public class CameraBase
    {
        private const double Fov = Math.PI / 4;

        public Point3d ReferenceCenter;

        internal Size Viewport = new Size(800, 600);
        internal double Altitude;
        private readonly double radius;
        private double[] eye, forward, right, up;

        internal CameraBase(double radius)
        {
            this.radius = radius;
            Altitude = 2 * radius;
            Update();
        }

        public Angle Latitude { get; internal set; }
        public Angle Longitude { get; internal set; }
        public Angle Heading { get; internal set; }
        public Angle Tilt { get; internal set; }

        public Angle ViewRange
        {
            get { return new Angle { Radians = 2 * Math.Atan(Math.Tan(Fov / 2) * Altitude / radius) }; }
        }

        public Vector3 Position
        {
            get { return new Vector3((float)eye[0], (float)eye[1], (float)eye[2]); }
        }

        public Frustum ViewFrustum
        {
            get { return new Frustum(this); }
        }

        internal void Update()
        {
            double lat = Latitude.Radians, lon = Longitude.Radians;
            double[] n = { Math.Cos(lat) * Math.Cos(lon), Math.Cos(lat) * Math.Sin(lon), Math.Sin(lat) };
            double r = radius + Altitude;
            eye = new double[] { n[0] * r, n[1] * r, n[2] * r };
            forward = new double[] { -n[0], -n[1], -n[2] };
            right = new double[] { -Math.Sin(lon), Math.Cos(lon), 0 };
            up = new double[] { -Math.Sin(lat) * Math.Cos(lon), -Math.Sin(lat) * Math.Sin(lon), Math.Cos(lat) };
            ReferenceCenter = new Point3d(eye[0], eye[1], eye[2]);
        }

        /// <summary>
        /// Camera-space coordinates (right, up, depth) of an absolute point.
        /// </summary>
        internal double[] ToView(double x, double y, double z)
        {
            double[] d = { x - eye[0], y - eye[1], z - eye[2] };
            return new double[] { Dot(d, right), Dot(d, up), Dot(d, forward) };
        }

        internal double TanHalfX
        {
            get { return Math.Tan(Fov / 2) * Viewport.Width / Math.Max(1, Viewport.Height); }
        }

        internal double Near
        {
            get { return Altitude / 10; }
        }

        internal double Far
        {
            get { return Altitude + 2 * radius; }
        }

        private static double Dot(double[] a, double[] b)
        {
            return a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        }

        /// <summary>
        /// Screen position in pixels of a point relative to ReferenceCenter, with depth Z in [0, 1]
        /// between the near and far planes (above 1 behind the camera).
        /// </summary>
        public Vector3 Project(Vector3 point)
        {
            double[] v = ToView(point.X + ReferenceCenter.X, point.Y + ReferenceCenter.Y, point.Z + ReferenceCenter.Z);
            double t = Math.Tan(Fov / 2);
            return new Vector3((float)(Viewport.Width / 2.0 * (1 + v[0] / (v[2] * TanHalfX))),
                (float)(Viewport.Height / 2.0 * (1 - v[1] / (v[2] * t))),
                (float)(Far * (v[2] - Near) / (v[2] * (Far - Near))));
        }
    }

    /// <summary>
    /// The camera's view volume: near, far and four side planes.
    /// </summary>
    public class Frustum
    {
        private readonly CameraBase camera;

        internal Frustum(CameraBase camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// Outside flags of a point: one bit per plane.
        /// </summary>
        private int Outside(Vector3 p)
        {
            double[] v = camera.ToView(p.X, p.Y, p.Z);
            double ty = Math.Tan(Math.PI / 8), tx = camera.TanHalfX;
            return (v[2] < camera.Near ? 1 : 0) | (v[2] > camera.Far ? 2 : 0) | (v[0] > v[2] * tx ? 4 : 0)
                | (v[0] < -v[2] * tx ? 8 : 0) | (v[1] > v[2] * ty ? 16 : 0) | (v[1] < -v[2] * ty ? 32 : 0);
        }

        public bool ContainsPoint(Vector3 point)
        {
            return Outside(point) == 0;
        }

        /// <summary>
        /// False only when all corners lie outside one same plane.
        /// </summary>
        public bool Intersects(BoundingBox box)
        {
            int all = ~0;
            foreach (Vector3 c in box.Corners)
                all &= Outside(c);
            return all == 0;
        }
    }
}

namespace WorldWind.Renderable
{
    public enum RenderPriority
    {
        AtmosphericImages = 200
    }

    /// <summary>
    /// A layer of the world, on when created: the host calls Initialize once, then Update and
    /// Render each frame while IsOn.
    /// </summary>
    public abstract class RenderableObject : IDisposable
    {
        public bool isSelectable;
        protected bool isInitialized;
        private bool isOn;

        protected RenderableObject(string name)
        {
            Name = name;
            isOn = true;
        }

        protected RenderableObject(string name, World parentWorld) : this(name)
        {
        }

        public string Name { get; set; }
        public virtual bool IsOn
        {
            get { return isOn; }
            set { isOn = value; }
        }
        public RenderPriority RenderPriority { get; set; }

        internal bool Initialized
        {
            get { return isInitialized; }
        }

        public virtual void Initialize(DrawArgs drawArgs)
        {
        }

        public virtual void Update(DrawArgs drawArgs)
        {
        }

        public virtual void Render(DrawArgs drawArgs)
        {
        }

        public virtual bool PerformSelectionAction(DrawArgs drawArgs)
        {
            return false;
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// The layer list's right-click menu.
        /// </summary>
        public virtual void BuildContextMenu(ContextMenu menu)
        {
            menu.MenuItems.Add("Properties", new EventHandler(OnPropertiesClick));
        }

        protected virtual void OnPropertiesClick(object sender, EventArgs e)
        {
        }
    }
}

namespace WorldWind.PluginEngine
{
    /// <summary>
    /// A plug-in: the host sets m_Application and PluginDirectory, then calls Load, and Unload on exit.
    /// </summary>
    public abstract class Plugin
    {
        protected internal MainApplication m_Application;

        public MainApplication Application
        {
            get { return m_Application; }
        }

        public MainApplication ParentApplication
        {
            get { return m_Application; }
        }

        public string PluginDirectory { get; set; }

        public virtual void Load()
        {
        }

        public virtual void Unload()
        {
        }
    }
}

namespace WorldWind.Menu
{
    /// <summary>
    /// A Tools button that shows and hides a plug-in's main control.
    /// </summary>
    public class WindowsControlMenuButton : ToolStripButton
    {
        private readonly Control control;

        public WindowsControlMenuButton(string name, string iconPath, Control control)
            : base(name, new Bitmap(new MemoryStream(File.ReadAllBytes(iconPath))))
        {
            this.control = control;
            ToolTipText = name;
            DisplayStyle = ToolStripItemDisplayStyle.Image;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            control.Visible = !control.Visible;
            Checked = control.Visible;
        }
    }
}

namespace WorldWind.Configuration
{
    public class SettingsBase
    {
        public enum LocationType { UserData }

        public static string DefaultLocation(LocationType type)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
    }
}
