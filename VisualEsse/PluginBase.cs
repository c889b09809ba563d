/*
 * Base class for the application's plugins. Load shows the shared time control, reads the world's
 * equatorial radius once, and, for a plugin with a menu bitmap, builds its main control, a
 * tools-menu button and an optional main layer. Layers added through AddRenderableObject go into
 * one static list shared by every plugin. Each add or removal restacks their drawing radii by list
 * position and refreshes the reorder form if it is open. The control panel and the reorder form
 * are static and created on first use. The main control's visibility drives the control-panel
 * items and the main layer's IsOn, and Unload undoes the Load steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VisualEsse.UI;
using WorldWind;
using WorldWind.Menu;
using WorldWind.Renderable;
using WorldWind.PluginEngine;

namespace VisualEsse
{
    /// <summary>
    /// Common ancestor of all plugins that implement the application's functionality.
    /// </summary>
    public abstract class PluginBase : Plugin
    {
        /// <summary>
        /// Key under which the "Reorder layers..." link is registered in the shared control panel.
        /// </summary>
        private const string OrderLayersButtonKey = "EsseLayersOrderingFormKey";

        protected string pluginName;
        protected WindowsControlMenuButton mainMenuButton;
        private Control mainControl;
        private RenderableObject mainRenderable;

        private static ControlPanel controlPanel;
        private CommandLineArgs commandLineArgs;
        private TimeControl timeControl;
        private static LayersOrderForm layersOrderForm;

        /// <summary>
        /// Surface layers of all plugins, in the order they were added; that order sets each
        /// layer's drawing radius in UpdateLayersRadius.
        /// </summary>
        private static List<RenderableObject> ownLayers = new List<RenderableObject>();

        /// <summary>
        /// Set by the first plugin to load and then used by all; 0 means it has not been read yet.
        /// </summary>
        private static double equatorialRadius;

        static PluginBase()
        {
            // Runs once, before any plugin instance exists.
            PluginExtensions.Initialize();
        }

        protected PluginBase(string pluginName)
        {
            this.commandLineArgs = new CommandLineArgs(MainApplication.CmdArgs);
            this.pluginName = pluginName;

        }

        /// <summary>
        /// Subclasses override this to supply their own UI; the default is an empty Control.
        /// </summary>
        protected virtual Control CreateMainControl()
        {
            return new Control();           
        }

        /// <summary>
        /// Returning null means Load adds no layer.
        /// </summary>
        protected virtual RenderableObject CreateMainRenderable()
        {
            return null;
        }

        public TimeControl TimeControl
        {
            get
            {
                // Lazily shows the time control if Load has not already assigned it.
                if (this.timeControl == null)
                     return this.timeControl = this.ControlPanel.ShowTimeControl();
                return this.timeControl;
            }
        }

        public override void Load()
        {
            try
            {
                base.Load();
                this.timeControl = this.ControlPanel.ShowTimeControl();

                if (equatorialRadius == 0.0)
                    equatorialRadius = m_Application.WorldWindow.CurrentWorld.EquatorialRadius;

                string iconPath = MenuBitmapAttribute.GetMenuBitmapPath(this);
                if (iconPath != null)   // plugin always has MainControl, External loader doesn't
                {
                    AddControlPanelItems();

                    mainControl = CreateMainControl();
                    // Visible is set before the handler is attached, so this assignment does not
                    // run AddControlPanelItems a second time.
                    mainControl.Visible = true;
                    mainControl.VisibleChanged += new EventHandler(OnControlVisibleChanged);

                    // The icon path from the attribute is relative to the plugin directory.
                    mainMenuButton = new WindowsControlMenuButton(
                        pluginName,
                        Path.Combine(this.PluginDirectory, iconPath),
                        mainControl);

                    Application.WorldWindow.MenuBar.AddToolsMenuButton(mainMenuButton);

                    // The main layer goes through AddRenderableObject so it joins the shared list
                    // and gets a radius.
                    mainRenderable = CreateMainRenderable();
                    if (mainRenderable != null)
                    {
                        AddRenderableObject(mainRenderable);
                    }
                }
            }
            catch (Exception x)
            {
                // Logs the failure with the plugin name, then rethrows so the host still sees it.
                Trace.WriteLine(String.Format("Exception when loading plugin {0}: {1}", this.pluginName, x.Message));
                throw x;
            }
        }

        /// <summary>
        /// Hook run on Load and each time the main control becomes visible.
        /// </summary>
        protected virtual void AddControlPanelItems()
        {
        }

        protected virtual void RemoveControlPanelItems()
        {
        }

        /// <summary>
        /// Adds the layer to the world and to the shared list, then restacks every shared layer's
        /// radius. With a radius of 1000, the first surface layer gets 1000.5 and the second
        /// 1005.5.
        /// </summary>
        protected void AddRenderableObject(RenderableObject layer)
        {
            this.ParentApplication.WorldWindow.CurrentWorld.RenderableObjects.Add(layer);

            ownLayers.Add(layer);
            PluginBase.UpdateLayersRadius();

            if (layersOrderForm != null)
            {
                lock (ownLayers)
                {
                    // Reassigning DataSource makes the open form show the updated list.
                    layersOrderForm.DataSource = ownLayers;
                }
            }
        }

        /// <summary>
        /// Only refreshes the reorder form; radii and the world's layer list are left unchanged.
        /// </summary>
        public void RenderableObjectUpdated(RenderableObject layer)
        {
            if (layersOrderForm != null)
            {
                lock (ownLayers)
                {
                    layersOrderForm.DataSource = ownLayers;
                }
            }
        }

        /// <summary>
        /// After removal the remaining layers move down to fill the gap in the radius order.
        /// </summary>
        protected void RemoveRenderableObject(RenderableObject layer)
        {
            this.ParentApplication.WorldWindow.CurrentWorld.RenderableObjects.Remove(layer);

            ownLayers.Remove(layer);
            PluginBase.UpdateLayersRadius();

            if (layersOrderForm != null)
            {
                lock (ownLayers)
                    layersOrderForm.DataSource = ownLayers;
            }
        }

        public override void Unload()
        {
            try
            {
                // The handler is detached first, so closing and disposing the control cannot call
                // OnVisibilityChanged.
                if (mainControl != null && mainControl.IsHandleCreated)
                {
                    mainControl.VisibleChanged -= new EventHandler(this.OnControlVisibleChanged);
                    if (mainControl is Form)
                        ((Form)mainControl).Close();
                    mainControl.Dispose();
                    mainControl = null;
                }

                if (mainRenderable != null)
                {
                    // Removed through RemoveRenderableObject so the shared list and the radii stay
                    // consistent.
                    RemoveRenderableObject(mainRenderable);
                    mainRenderable.Dispose();
                    mainRenderable = null;
                }

                Application.WorldWindow.MenuBar.RemoveToolsMenuButton(mainMenuButton);
                RemoveControlPanelItems();
                base.Unload();
            }
            catch (Exception x)
            {
                Trace.WriteLine(String.Format("Exception when unloading plugin {0}: {1}", this.pluginName, x.Message));
                throw x;
            }
        }

        /// <summary>
        /// Items are added before the layer is turned on, and removed only after it is turned off.
        /// </summary>
        protected virtual void OnVisibilityChanged(bool visible)
        {
            if (visible)
                AddControlPanelItems();
            if (mainRenderable != null)
                mainRenderable.IsOn = visible;
            if (!visible)
                RemoveControlPanelItems();
        }

        private void OnControlVisibleChanged(object sender, EventArgs e)
        {
            // Reads the control's current Visible value, not the event arguments.
            OnVisibilityChanged(mainControl.Visible);
        }

        public Control MainControl
        {
            get
            {
                return this.mainControl;
            }
        }

        /// <summary>
        /// The first access by any plugin creates one panel for all of them, adds it to the root
        /// widget and adds the reorder link.
        /// </summary>
        public ControlPanel ControlPanel
        {
            get
            {
                if (controlPanel == null)
                {
                    controlPanel = new ControlPanel(this.m_Application.WorldWindow);
                    DrawArgs.RootWidget.ChildWidgets.Add(controlPanel);

                    VisualEsse.UI.HyperlinkButton lb = (VisualEsse.UI.HyperlinkButton)controlPanel.AddControl(OrderLayersButtonKey, typeof(HyperlinkButton));
                    lb.Text = "Reorder layers...";
                    lb.ClientSize = new Size(240, 20);
                    lb.Click += OnShowReorder;
                }

                return controlPanel;
            }
        }

        public CommandLineArgs CommandLineArgs
        {
            get { return this.commandLineArgs; }
        }

        /// <summary>
        /// Only one reorder form exists at a time; a later click brings the open one to the front.
        /// </summary>
        private static void OnShowReorder(object sender, MouseEventArgs e)
        {
            if (layersOrderForm == null)
            {
                layersOrderForm = new LayersOrderForm();
                // FormClosed clears the static field, so the next click creates a new form.
                layersOrderForm.FormClosed += OnLayersOrderFormClosed;
                layersOrderForm.Reordered += OnLayersReordered;

                layersOrderForm.DataSource = ownLayers;
                layersOrderForm.Show();
            }
            else
            {
                layersOrderForm.Activate();
            }
        }

        /// <summary>
        /// Recomputes radii from the list's current order.
        /// </summary>
        private static void OnLayersReordered(object sender, EventArgs e)
        {
            PluginBase.UpdateLayersRadius();
        }

        /// <summary>
        /// Numbers surface layers from 601 up in list order; three such layers get 601, 602 and
        /// 603.
        /// </summary>
        private static void UpdateLayersPriorities()
        {
            lock (ownLayers)
            {
                int baseLayerPriority = 601;

                for (int i = 0; i < ownLayers.Count; i++)
                {
                    IRenderableAtEarthSurface renderable = ownLayers[i] as IRenderableAtEarthSurface;
                    if (renderable != null)
                        renderable.Priority = (RenderPriority)(baseLayerPriority++);
                }
            }
        }

        /// <summary>
        /// The counter advances only for surface layers, so other entries leave no gap: 1.0005R,
        /// 1.0055R, 1.0105R and so on.
        /// </summary>
        private static void UpdateLayersRadius()
        {
            lock (ownLayers)
            {
                int incrementCounter = 0;
                for (int i = 0; i < ownLayers.Count; i++)
                {
                    IRenderableAtEarthSurface renderable = ownLayers[i] as IRenderableAtEarthSurface;
                    if (renderable != null)
                        renderable.SurfaceDrawingRadius = (float)(equatorialRadius * (1.0005f + 0.005 * incrementCounter++));
                }
            }
        }

        private static void OnLayersOrderFormClosed(object sender, FormClosedEventArgs e)
        {
            // The next OnShowReorder creates a fresh form.
            layersOrderForm = null;
        }
    }
}
