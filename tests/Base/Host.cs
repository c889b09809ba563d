/*
 * Runs one shared main window for all UI tests, created lazily on a background
 * single-threaded-apartment thread that owns its message loop. The other members marshal work onto
 * that thread through the window's Invoke: Do runs code there and hands back its result, Until
 * polls a condition there while the loop keeps drawing, Click feeds a press and release to the
 * world window's own handlers, and Load builds a plug-in and loads it there. TestLayer and
 * TestPlugin record frames drawn and disposal, so tests can check what loading, hiding and
 * unloading did.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VisualEsse;
using WorldWind;
using WorldWind.Renderable;

namespace Tests.Base
{
    /// <summary>
    /// One stand-in main window on its own UI thread, as the host program runs it.
    /// </summary>
    static class Host
    {
        /// <summary>
        /// Null until the first get of App; written on the UI thread and read by the caller only
        /// after ready is signalled.
        /// </summary>
        static MainApplication app;

        public static MainApplication App
        {
            get
            {
                // Locked so that two tests reaching App at the same time still create only one
                // window.
                lock (typeof(Host))
                    if (app == null)
                    {
                        // The caller waits for this, because Control.Invoke needs the window
                        // handle that Show creates.
                        ManualResetEvent ready = new ManualResetEvent(false);
                        // The window is created, shown and run on the same thread, since WinForms
                        // controls belong to their creating thread; ready is set before
                        // Application.Run, which blocks for the window's lifetime.
                        Thread ui = new Thread(() => { app = new MainApplication(); app.Show(); ready.Set(); Application.Run(app); });
                        // A background thread lets the process end while the message loop is still
                        // running.
                        ui.IsBackground = true;
                        // Windows Forms needs its UI thread in a single-threaded apartment.
                        ui.SetApartmentState(ApartmentState.STA);
                        ui.Start();
                        ready.WaitOne();
                    }
                return app;
            }
        }

        /// <summary>
        /// Invoke blocks until f has run on the UI thread and returns its result as object, so the
        /// cast restores T.
        /// </summary>
        public static T Do<T>(Func<T> f) { return (T)App.Invoke(f); }

        public static void Do(Action a) { App.Invoke(a); }

        /// <summary>
        /// Waits, frames running, until the condition holds (at most 5 s).
        /// </summary>
        public static bool Until(Func<bool> condition)
        {
            // About 100 checks 50 ms apart, the sleep coming only after a false check; the test
            // thread sleeps while the UI thread is free to render.
            for (int i = 0; i < 100; i++, Thread.Sleep(50))
                if (Do(condition))
                    return true;
            return false;
        }

        /// <summary>
        /// A left click at a window point, given to the world window as the system would.
        /// </summary>
        public static void Click(Point p)
        {
            // The handlers are protected, so reflection reaches them; invoking these virtual
            // methods runs the world window's overrides.
            MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo up = typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
            // Press and release go in one Invoke, back to back on the window's own thread.
            Do(() => { down.Invoke(App.WorldWindow, new object[] { e }); up.Invoke(App.WorldWindow, new object[] { e }); });
        }

        public static T Load<T>() where T : VisualEsse.PluginBase, new()
        {
            // The plug-in is constructed on the calling thread but loaded on the UI thread; Load
            // returns only after LoadPlugin has finished.
            T p = new T();
            Do(() => App.LoadPlugin(p, PluginExtensions.HomeDirectory));
            return p;
        }
    }

    /// <summary>
    /// A layer that only counts Render calls and flags Dispose, so tests can tell when it is drawn
    /// and when it is released.
    /// </summary>
    class TestLayer : RenderableObject, IRenderableAtEarthSurface
    {
        public int Frames;
        public bool Disposed;
        public TestLayer() : base("test layer") { }
        public double SurfaceDrawingRadius { get; set; }
        public RenderPriority Priority { get; set; }
        public override void Render(DrawArgs drawArgs) { Frames++; }
        public override void Dispose() { Disposed = true; }
    }

    /// <summary>
    /// Unlike BarePlugin, it carries a menu bitmap, which gives it a button, main control and
    /// layer.
    /// </summary>
    [MenuBitmap("pushpin.png")]
    class TestPlugin : VisualEsse.PluginBase
    {
        public TestLayer Layer;
        public TestPlugin() : base("Test") { }
        /// <summary>
        /// The assignment keeps the new layer for tests while also returning it to the base class.
        /// </summary>
        protected override RenderableObject CreateMainRenderable() { return Layer = new TestLayer(); }
        /// <summary>
        /// The same key is added and removed, so hiding or unloading takes off exactly the item
        /// that loading added.
        /// </summary>
        protected override void AddControlPanelItems() { ControlPanel.AddControl("test-item", typeof(VisualEsse.UI.Label)); }
        protected override void RemoveControlPanelItems() { ControlPanel.RemoveControl("test-item"); }
    }

    /// <summary>
    /// A plug-in with no menu bitmap: no Tools button, main control or layer.
    /// </summary>
    class BarePlugin : VisualEsse.PluginBase
    {
        public BarePlugin() : base("Bare") { }
    }
}
