/*
 * Draws one gridded environmental parameter as Direct3D geometry on the globe and rebuilds that
 * geometry on a worker thread when the parameter, world time, palette, algorithm, radius or
 * visible region changes. The constructor connects control-panel, time and watcher events to flags
 * (dataChanged, requiredRebuild, isWatchingValue), and Render checks those flags once per frame. A
 * finished build is stored in geometryInQueue, and the next frame swaps it into geometry. While
 * value watching is on, Render also starts background point lookups that interpolate the grid at
 * the camera centre. Palette choices are cached per data-source type, algorithm type and
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using WorldWind;
using WorldWind.Renderable;
using VisualEsse.DataEngine.Types;

using VisualEsse.DataEngine;
using VisualEsse.UI;
using VisualEsse.Visualization;

namespace VisualEsse.Plugins
{
    /// <summary>
    /// Globe layer that owns its data provider, its current geometry and an optional properties
    /// dialog, and releases all three in Dispose.
    /// </summary>
    public sealed class SurfaceDrawings : WorldWind.Renderable.RenderableObject, IRenderableAtEarthSurface
    {
        /// <summary>
        /// Generated once per instance, so each layer has its own identity even when two layers
        /// share a name.
        /// </summary>
        Guid personalID = Guid.NewGuid();
        public Guid PersonalID
        {
            get { return personalID; }
        }
        event EventHandler visibilityChanged;
        /// <summary>
        /// The add and remove accessors lock on the instance, so handlers can be attached from
        /// different threads; the IsOn setter raises the event.
        /// </summary>
        public event EventHandler VisibilityChanged
        {
            add
            {
                lock (this)
                {
                    visibilityChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    visibilityChanged -= value;
                }
            }
        }
        //Const
        const float minVisibleRectSize = 20f;
        //Private fields
        bool visible = true;
        GridsPlugin essePlugin;
        WorldWindow worldWindow;
        DataProvider dataProvider;
        EsseParameterDescription selectedParameter;
        /// <summary>
        /// Set by the parameter and world-time handlers. Render clears it, creates a fresh data
        /// source for the clamped current time and forces a rebuild.
        /// </summary>
        bool dataChanged = false;
        bool disposed;
        float radius = 0.0f; //Radius, in meters, for the layer
        /// <summary>
        /// Region used by the last build. Render replaces it when the inflated view leaves it, or
        /// when the view falls below 70% of its size on either axis.
        /// </summary>
        private GeoRect visibleRect = GeoRect.Empty;//Visible (blown) rest rectangle in degrees
        /// <summary>
        /// First piece of visibleRect clipped to the data's definition rectangle at the last build.
        /// A new region starts a build only when its clipped piece differs from this one.
        /// </summary>
        private GeoRect activeRect = GeoRect.Empty;
        /// <summary>
        /// Refreshed every frame from the camera. Geometry is drawn translated by its negation, and
        /// labels are projected relative to it.
        /// </summary>
        Vector3 referenceCenter = new Vector3(0, 0, 0);
        /// <summary>
        /// Geometry currently drawn. Render disposes it when a newer one arrives, and Dispose
        /// releases it.
        /// </summary>
        D3DCompositeGeometricObject geometry = null;
        /// <summary>
        /// Written by the build-completion callback on a worker thread. Render reads and clears it
        /// at the start of the next frame.
        /// </summary>
        D3DCompositeGeometricObject geometryInQueue = null;
        UI.GridParameterControlTab controlTab = null;
        IAlgorithm algorithm = null;
        IGrid2dDataSource dataSource = null;
        PaletteHash palettes;
        PropertiesForm propertiesDlg = null;
        TimeControl timeControl = null;
        string message = string.Empty;

        /// <summary>
        /// Turned on and off by the parameter watcher's start and stop events. While true, Render
        /// keeps the displayed value in step with the camera centre.
        /// </summary>
        bool isWatchingValue = false;
        /// <summary>
        /// Point whose value is currently shown. Resetting it to (-90, -180) makes the next frame's
        /// camera point differ from it, which forces a new lookup.
        /// </summary>
        Nullable<GeoPoint> watchCurrentPoint = null;
        /// <summary>
        /// Point sent to the pending lookup. It becomes watchCurrentPoint when that lookup is
        /// collected.
        /// </summary>
        Nullable<GeoPoint> watchRequestPoint = null;
        /// <summary>
        /// True from BeginBuildGeometricObject until the completion callback ends. Render starts no
        /// new build while it is set.
        /// </summary>
        bool isBuilding = false;
        /// <summary>
        /// Forces a build even when the data and region are unchanged. Algorithm, palette, property
        /// and radius changes set it, and starting a build clears it.
        /// </summary>
        bool requiredRebuild = false;
        /// <summary>
        /// Pending GetValueInPoint call. At most one is in flight, and a new one starts only after
        /// this one is collected and set to null.
        /// </summary>
        IAsyncResult watchAsync = null;
        //Constructor
        public SurfaceDrawings(GridsPlugin plugin, string layerName, DataProvider dataProvider, WorldWindow worldWindow)
            : base(layerName)
        {
            essePlugin = plugin;

            // Draws the layer at the host's atmospheric-images priority.
            RenderPriority = RenderPriority.AtmosphericImages;
            this.worldWindow = worldWindow;

            //Create time control dialog
            timeControl = essePlugin.ControlPanel.ShowTimeControl();
            palettes = new PaletteHash();
            this.DataProvider = dataProvider;
            //Add tab to control panel and rearrange it
            controlTab = essePlugin.AddLayerToControlPanel(this);
            controlTab.DataSourceControl.DataProvider = dataProvider;
            controlTab.DataSourceControl.ParameterChanged += new EventHandler<ParameterChangedEventArgs>(OnParameterChanged);
            // Stays DateTime.Now if an exception escapes before the provider's TimeMax is read,
            // and the world time below is then set to that value.
            DateTime time = DateTime.Now;
            try
            {
                controlTab.AlgorithmControl.PaletteDescriptionChangeEvent +=
                    new PaletteDescriptionChangeHandler(PaletteChanged);
                geometry = null;
                time = dataProvider.TimeMax;
                // If the first data source cannot be created, the parameter is cleared, and Render
                // then returns early until a parameter is chosen.
                try
                {
                    SelectedParameter = controlTab.DataSourceControl.SelectedParameter;
                    DataSource = dataProvider.CreateDataSource(selectedParameter, time);
                    controlTab.ParameterWatcher.Units = selectedParameter.Units;
                }
                catch (Exception e)
                {
                    DataSource = null;
                    SelectedParameter = null;
                    System.Diagnostics.Trace.WriteLine(e.Message);
                }
                // Set after the data source so UpdateAlgorithmSettings can apply a palette. The
                // setter also sets requiredRebuild, which makes the first Render start a build.
                this.Algorithm = typeof(ColorMapAlgorithm);
                controlTab.LayerControl.SelectedObject = this;
                essePlugin.ControlPanel.RearrangeControls();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.StackTrace, e.Message);
            }
            // The world time is assigned before OnWorldTimeChanged is attached, so this initial
            // assignment does not reach that handler.
            essePlugin.TimeControl.WorldTime.Time = time;
            essePlugin.TimeControl.WorldTime.TimeChanged +=
                new WorldTimeChangedHandler(OnWorldTimeChanged);
            // Places the surface 0.5% above the equatorial radius. For example, a radius of
            // 6,378,137 m gives about 6,410,028 m.
            radius = (float)(worldWindow.CurrentWorld.EquatorialRadius * 1.005);
            controlTab.ParameterWatcher.ParameterWatchingStarted +=
                new EventHandler(ParameterWatcher_ParameterWatchingStarted);
            controlTab.ParameterWatcher.ParameterWatchingStopped +=
                new EventHandler(ParameterWatcher_ParameterWatchingStopped);
        }

        /// <summary>
        /// Clears both points, so the first frame after a restart sees a camera point different
        /// from null and starts a fresh lookup.
        /// </summary>
        private void ParameterWatcher_ParameterWatchingStopped(object sender, EventArgs e)
        {
            isWatchingValue = false;
            watchRequestPoint = watchCurrentPoint = null;
        }

        private void ParameterWatcher_ParameterWatchingStarted(object sender, EventArgs e)
        {
            isWatchingValue = true;
        }

        #region Public properties
        /// <summary>
        /// Unlike SurfaceDrawingRadius, assigning here does not set requiredRebuild. Label
        /// placement uses the new value at once.
        /// </summary>
        public float Radius
        {
            get { return radius; }
            set { radius = value; }
        }
        #endregion
        #region PrivateProperties

        /// <summary>
        /// Moves the time-context registration from the old provider to the new one. Null is
        /// accepted on either side.
        /// </summary>
        DataProvider DataProvider
        {
            get { return dataProvider; }
            set
            {
                if (dataProvider != null)
                    timeControl.RemoveTimeContext(dataProvider);
                dataProvider = value;
                if (value != null)
                    timeControl.AddTimeContext(dataProvider);
            }
        }
        IGrid2dDataSource DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
            }
        }
        /// <summary>
        /// Besides storing the value, it passes the parameter to the layer control when that
        /// control exists.
        /// </summary>
        public EsseParameterDescription SelectedParameter
        {
            get { return selectedParameter; }
            set
            {
                selectedParameter = value;
                if (this.controlTab.LayerControl != null)
                    this.controlTab.LayerControl.ParameterChanged(selectedParameter);
            }
        }
        /// <summary>
        /// The parameter is stored before the units are read, so the watcher shows the new
        /// parameter's units. dataChanged makes the next frame load that parameter's data.
        /// </summary>
        private void OnParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            SelectedParameter = e.Parameter;
            essePlugin.RenderableObjectUpdated(this);
            controlTab.ParameterWatcher.Units = selectedParameter.Units;
            dataChanged = true;
        }
        /// <summary>
        /// Only raises the flag. Render reads the world time later and clamps it to the provider's
        /// range.
        /// </summary>
        public void OnWorldTimeChanged(DateTime time)
        {
            dataChanged = true;
        }
        /// <summary>
        /// Setting a type creates a new instance through its public parameterless constructor. A
        /// type that does not implement IAlgorithm throws. A rebuild is requested, the cached or
        /// default palette is applied, and the control tab and open dialog are pointed at the new
        /// instance.
        /// </summary>
        [TypeConverter(typeof(AlgorithmNameConverter))]
        [DisplayMode(DisplayModeAttribute.ControlType.TypeSelectorCombobox, typeof(AlgorithmNameConverter))]
        [Description("A visualization algorithm that is used to draw the data.")]
        [Category("Visualization")]
        public Type Algorithm
        {
            get { return algorithm.GetType(); }
            set
            {
                IAlgorithm algorithm = Activator.CreateInstance(value) as IAlgorithm;
                if (algorithm == null)
                {
                    throw new Exception("Selected algorithm is incorrect");
                }
                this.algorithm = algorithm;
                this.requiredRebuild = true;
                UpdateAlgorithmSettings();
                if (controlTab.AlgorithmControl != null)
                    controlTab.AlgorithmControl.SelectedObject = this.algorithm;
                algorithm.OnSettingsUpdate += new AlgorithmSettingsUpdated(algorithm_OnSettingsUpdate);
                if (propertiesDlg != null)
                    propertiesDlg.UpdateTab(PropertiesForm.TabAlgorithm, this.algorithm);
            }
        }

        /// <summary>
        /// Assigning the selected object again makes the algorithm control show the updated
        /// settings.
        /// </summary>
        void algorithm_OnSettingsUpdate(IAlgorithm algorithm)
        {
            controlTab.AlgorithmControl.SelectedObject = algorithm;
        }
        /// <summary>
        /// Raises VisibilityChanged on every assignment, including one that does not change the
        /// value. Render draws nothing while this is false.
        /// </summary>
        public override bool IsOn
        {
            get { return visible; }
            set
            {
                visible = value;
                if (visibilityChanged != null)
                    visibilityChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Maps a position to whole-degree offsets from the north-west corner: Y = 90 - latitude
        /// and X = longitude + 180, each truncated toward zero. For example, latitude 45.7 and
        /// longitude -30.2 give Y = 44 and X = 149. Out-of-range inputs are first reduced with %,
        /// which keeps the sign of the input.
        /// </summary>
        System.Drawing.PointF GetPointFromCoord(double latitude, double longitude)
        {
            if (Math.Abs(latitude) > 90)
                latitude = latitude % 90;

            if (Math.Abs(longitude) > 180)
                longitude = longitude % 180;

            System.Drawing.PointF point = new System.Drawing.PointF();

            if (latitude == 90)
                point.Y = 0;
            else if (latitude == -90)
                point.Y = 180;
            else
                point.Y = (float)((int)(90 - latitude));

            if (longitude == -180)
                point.X = 0;
            else if (longitude == 180)
                point.X = 360;
            else
                point.X = (float)((int)(longitude + 180));

            return point;
        }
        /// <summary>
        /// Estimates the visible latitude/longitude rectangle. Two corners are placed at half the
        /// view range from the camera centre, at angles set by heading and tilt, and are converted
        /// back to degrees. For example, at latitude 0, longitude 0, a 20° view range, heading 0
        /// and tilt 0, the corners are (-7.07, -7.07) and (7.07, 7.07). The rectangle is then
        /// widened more as the camera's position leans toward the Z axis, and its latitudes are
        /// clamped to ±85.
        /// </summary>
        GeoRect GetVisibleRegion(DrawArgs drawArgs)
        {
            double angle = drawArgs.WorldCamera.ViewRange.Degrees * 0.5;

            PointF Center = GetPointFromCoord(
                drawArgs.WorldCamera.Latitude.Degrees,
                drawArgs.WorldCamera.Longitude.Degrees);

            double TiltValue = drawArgs.WorldCamera.Tilt.Degrees / 90;

            // Subtracting π/2 turns heading 0 into -π/2, so the corner at fHead + 3π/4 lies to the
            // north-east and the tilted corner lies to the south-west.
            double fHead = drawArgs.WorldCamera.Heading.Radians - Math.PI / 2.0;

            PointF msPointBR = new PointF((float)(Center.X + Math.Cos(fHead + (3 * Math.PI / 4)) * angle),
                (float)(Center.Y - Math.Sin(fHead + (3 * Math.PI / 4)) * angle));

            PointF msPointTR = new PointF((float)(Center.X + Math.Cos(fHead - Math.PI / 4.0 + Math.PI / 4.0 * TiltValue) * angle),
                (float)(Center.Y - Math.Sin(fHead - Math.PI / 4.0 + Math.PI / 4.0 * TiltValue) * angle));

            msPointBR.X = msPointBR.X - 180;
            msPointBR.Y = 90 - msPointBR.Y;

            msPointTR.X = msPointTR.X - 180;
            msPointTR.Y = 90 - msPointTR.Y;

            GeoPoint LeftPoint = new GeoPoint(msPointTR.Y,
                msPointTR.X);
            GeoPoint RightPoint = new GeoPoint(msPointBR.Y,
                msPointBR.X);

            // When either corner reaches ±85° latitude, the view is treated as covering the whole
            // band from -180 to 180 and from -85 to 85.
            if (LeftPoint.Latitude <= -85 || RightPoint.Latitude >= 85)
            {
                LeftPoint.Longitude = -180;
                LeftPoint.Latitude = -85;

                RightPoint.Longitude = 180;
                RightPoint.Latitude = 85;
            }

            GeoRect geoRect = new GeoRect(LeftPoint, RightPoint);

            // Ratio of |Z| to the camera position's length, in 0..1. The polynomial gives 1 at 0,
            // falls below 1 in the middle (raised back to 1), and gives 1.88 at 0.8.
            double dDistance = Math.Abs((double)drawArgs.WorldCamera.Position.Z / (double)drawArgs.WorldCamera.Position.Length());
            float fAltitudeMultiplier = (float)(4.5f * dDistance * dDistance - 2.5f * dDistance + 1.0f);
            if (fAltitudeMultiplier < 1)
                fAltitudeMultiplier = 1;

            double Koef = (float)(2 * TiltValue + 1);

            // Above 0.7, the tilt factor 2·tilt/90 + 1 widens the rectangle further. It ranges
            // from 1 with no tilt to 3 at 90°.
            if (dDistance > 0.7)
                fAltitudeMultiplier *= (float)Koef;

            GeoRect source = GeoRect.Inflate(geoRect, fAltitudeMultiplier, 1.05f);
            source = new GeoRect(source.LeftLongitude, source.RightLongitude,
                source.BottomLatitude > -85 ? source.BottomLatitude : -85,
                source.TopLatitude < 85 ? source.TopLatitude : 85);
            return source;
        }
        /// <summary>
        /// Adds a 10% margin and clamps latitude to ±85, so small pans stay inside the built region
        /// and cause no rebuild.
        /// </summary>
        private GeoRect InflateVisibleRect(GeoRect rect)
        {
            GeoRect result = GeoRect.Inflate(rect, 1.1f, 1.1f);
            result = new GeoRect(result.LeftLongitude, result.RightLongitude,
                result.BottomLatitude > -85 ? result.BottomLatitude : -85,
                result.TopLatitude < 85 ? result.TopLatitude : 85);
            return result;
        }
        /// <summary>
        /// Sets isBuilding and clears requiredRebuild before the delegate starts, so the next
        /// frames neither start a second build nor repeat this one. World time is suspended until
        /// the completion callback resumes it. BeginInvoke runs the build on a thread-pool thread
        /// and calls GeometricObjectIsBuilt when it finishes.
        /// </summary>
        private IAsyncResult BeginBuildGeometricObject(Device device, GeoRect visibleRect)
        {
            isBuilding = true;
            requiredRebuild = false;
            controlTab.ProgressIndicator.Action = "Loading...";
            essePlugin.TimeControl.WorldTime.Suspend();
            GeoRect[] visibles = GeoRect.Intersect(visibleRect, this.dataSource.DataDefinitionRectangle);
            if (visibles.Length != 0)
                activeRect = visibles[0];
            else activeRect = GeoRect.Empty;
            BuildGeometricObjectDelegate buildGeometricObjectDelegate =
                new BuildGeometricObjectDelegate(BuildGeometricObject);
            return buildGeometricObjectDelegate.BeginInvoke(device, visibleRect, GeometricObjectIsBuilt, null);
        }
        /// <summary>
        /// Runs on a thread-pool thread. The algorithm builds the data of the visible region
        /// into the geometry in longitude/latitude degrees, which are then turned into points on
        /// the layer's sphere.
        /// </summary>
        private D3DCompositeGeometricObject BuildGeometricObject(Device device, GeoRect visibleRect)
        {
            D3DCompositeGeometricObject go = new D3DCompositeGeometricObject(device);
            algorithm.Work(dataSource.GetData(visibleRect), go);
            go.ProcessVertices<Visualization.VertexTypes.PositionColor>(MakeSpherical);
            go.ProcessVertices<Visualization.VertexTypes.PositionTexture>(MakeSpherical);
            go.ProcessVertices<Visualization.VertexTypes.PositionNormalColor>(MakeSpherical);
            return go;
        }
        /// <summary>
        /// Runs on the worker thread. It recovers the delegate from the AsyncResult to call
        /// EndInvoke, which rethrows any build exception into the catch. isBuilding is cleared
        /// last, after the result is stored, so Render cannot start another build before then.
        /// </summary>
        private void GeometricObjectIsBuilt(IAsyncResult asyncResult)
        {
            try
            {
                // The build is over, whether or not it failed, so world time goes on.
                essePlugin.TimeControl.WorldTime.Resume();
                System.Runtime.Remoting.Messaging.AsyncResult res =
                    (System.Runtime.Remoting.Messaging.AsyncResult)asyncResult;
                BuildGeometricObjectDelegate buildGeometricObjectDelegate =
                    res.AsyncDelegate as BuildGeometricObjectDelegate;
                geometryInQueue = buildGeometricObjectDelegate.EndInvoke(asyncResult);
                controlTab.ProgressIndicator.Action = "";
                // Forces the watched value to be looked up again against the new data.
                watchCurrentPoint = new GeoPoint(-90, -180);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            isBuilding = false;
        }
        /// <summary>
        /// Reads a public field named ReferenceCenter by reflection and converts it from Point3d to
        /// Vector3. Returns the zero vector when the camera type has no such field.
        /// </summary>
        public Vector3 GetReferenceCenter(WorldWind.Camera.CameraBase camera)
        {
            System.Type type = camera.GetType();
            FieldInfo fi = type.GetField("ReferenceCenter");
            if (fi != null)
            {
                Point3d rc = (Point3d)fi.GetValue(camera);
                return new Vector3((float)rc.X, (float)rc.Y, (float)rc.Z);
            }
            else return new Vector3(0, 0, 0);
        }
        /// <summary>
        /// Runs once per frame. It swaps in finished geometry, starts a build when needed, draws
        /// the geometry and its labels, updates the watched value, then restores the device state
        /// it changed.
        /// </summary>
        public override void Render(DrawArgs drawArgs)
        {
            if (!visible) return;
            if (selectedParameter == null) return;
            Microsoft.DirectX.Direct3D.Device device = drawArgs.device;
            referenceCenter = PluginExtensions.GetReferenceCenter(drawArgs.WorldCamera);
            if (geometryInQueue != null)
            {
                if (geometry != null)
                {
                    geometry.Dispose();
                }
                geometry = geometryInQueue;
                geometryInQueue = null;
                // A new geometry clears any "Building..." text set by the properties dialog.
                message = null;
            }

            // Computed every frame. During a build it is not compared with visibleRect, so view
            // changes made meanwhile are handled after the build finishes.
            GeoRect newViewRect = GetVisibleRegion(drawArgs);

            if (!isBuilding)
            {
                bool needRebuild = false;
                // The world time is clamped to the provider's range; for example, a time after
                // TimeMax loads TimeMax. If creating the source fails, the previous source stays
                // in use and a build still starts.
                if (dataChanged && selectedParameter != null)
                {
                    dataChanged = false;
                    needRebuild = true;
                    DateTime time = essePlugin.TimeControl.WorldTime.Time;
                    if (time < dataProvider.TimeMin) time = dataProvider.TimeMin;
                    if (time > dataProvider.TimeMax) time = dataProvider.TimeMax;
                    try
                    {
                        DataSource = dataProvider.CreateDataSource(selectedParameter, time);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.StackTrace, e.Message);
                    }
                    UpdateAlgorithmSettings();
                }
                // The rebuild test uses the view inflated by 10%, so a build starts before the
                // view's edge reaches the region's edge.
                GeoRect irect = GeoRect.Inflate(newViewRect, 1.1f, 1.1f);
                if ((!visibleRect.Contains(irect)) && dataSource != null)
                {
                    visibleRect = InflateVisibleRect(newViewRect);
                    GeoRect[] visibles = GeoRect.Intersect(visibleRect, this.dataSource.DataDefinitionRectangle);
                    if (visibles.Length != 0)
                    {
                        // Moving the view over areas without data gives the same clipped piece, so
                        // no build starts.
                        if (activeRect != visibles[0])
                            needRebuild = true;
                    }
                }
                else if (newViewRect.WidthLongitude / visibleRect.WidthLongitude < 0.7 ||
                    newViewRect.HeightLatitude / visibleRect.HeightLatitude < 0.7)
                {
                    if (dataSource != null)
                    {
                        visibleRect = InflateVisibleRect(newViewRect);
                        GeoRect[] visibles = GeoRect.Intersect(visibleRect, this.dataSource.DataDefinitionRectangle);
                        if (visibles.Length != 0)
                        {
                            if (activeRect != visibles[0])
                                needRebuild = true;
                        }
                    }
                }
                if (needRebuild || requiredRebuild)
                {
                    // Forces the watched value to be refreshed once the new geometry is built.
                    watchCurrentPoint = new GeoPoint(-90, -180);
                    BeginBuildGeometricObject(device, visibleRect);
                }
            }
            if (geometry == null) return;

            Matrix oldWorldMatrix = device.Transform.World;
            bool oldFog = device.RenderState.FogEnable;
            device.RenderState.FogEnable = false;
            device.RenderState.ZBufferEnable = true;
            bool oldLighting = device.RenderState.Lighting;

            device.RenderState.Lighting = false;
            // Geometry is positioned relative to the reference centre, so the world transform
            // moves the scene into that frame before drawing.
            device.Transform.World = Matrix.Translation(-referenceCenter);

            geometry.Draw();

            // Restored before the labels are drawn, because DrawTextLabel projects world positions
            // through the camera.
            device.Transform.World = oldWorldMatrix;

            // Each label is drawn in its own try, so one label that fails is logged and the
            // remaining labels are still drawn.
            foreach (TextLabel label in geometry.TextLabels)
            {
                try
                {
                    DrawTextLabel(drawArgs, label);
                }
                catch (Exception e)
                {
                    Utils.WriteMessage(e.Message + ": " + e.StackTrace);
                }
            }
            // Keeps at most one lookup in flight. A frame whose camera point differs from the
            // shown point either collects a finished lookup or starts a new one. A collected value
            // may be for an earlier point, and the next frame then sees a difference and starts
            // another lookup.
            if (isWatchingValue)
            {
                WorldWind.World.Settings.ShowCrosshairs = true;

                GeoPoint p = new GeoPoint((float)drawArgs.WorldCamera.Latitude.Degrees,
                    (float)drawArgs.WorldCamera.Longitude.Degrees);
                if (p != watchCurrentPoint)
                {
                    if (watchAsync != null)
                    {
                        if (watchAsync.IsCompleted)
                        {
                            try
                            {
                                // Exceptions from EndInvoke are ignored. GetValueInPoint itself
                                // returns null on failure, and that null is passed to the watcher.
                                controlTab.ParameterWatcher.Value =
                                    ((ProcessWatchingHandler)((System.Runtime.Remoting.Messaging.AsyncResult)watchAsync).AsyncDelegate).EndInvoke(watchAsync);
                            }
                            catch (Exception)
                            {
                            }
                            watchAsync = null;
                            watchCurrentPoint = watchRequestPoint;
                            watchRequestPoint = null;
                        }
                    }
                    else
                    {
                        ProcessWatchingHandler call = GetValueInPoint;
                        watchRequestPoint = p;
                        watchAsync = call.BeginInvoke(p, null, null);
                    }
                }
            }
            if (message != null && message != string.Empty)
               drawArgs.defaultDrawingFont.DrawText(null, message, 10, 50, Color.FromArgb(200, 0, 255, 0));
            device.Transform.World = oldWorldMatrix;
            device.RenderState.FogEnable = oldFog;
            device.RenderState.ZBufferEnable = true;
            device.RenderState.Lighting = oldLighting;
        }
        /// <summary>
        /// Runs on a thread-pool thread. It floors the point to the corner of its grid cell, reads
        /// that cell's 2×2 values and blends them bilinearly. For example, with a 2.5° step and
        /// latitude 41.0, the corner is 40.0 and uy = 0.4. Returns null for any failure, including
        /// an unknown field type.
        /// </summary>
        private string GetValueInPoint(GeoPoint point)
        {
            try
            {
                DateTime time = essePlugin.TimeControl.WorldTime.Time;
                GeoPoint step = dataProvider.GridStep;
                double latitude = step.Latitude * Math.Floor(point.Latitude / step.Latitude);
                double longitude = step.Longitude * Math.Floor(point.Longitude / step.Longitude);
                GeoRect rect = new GeoRect((float)longitude,
                    (float)longitude + step.Longitude,
                    (float)latitude,
                    (float)latitude + step.Latitude);
                object data = dataSource.GetData(rect);
                if (data is UniformScalarField2d)
                {
                    UniformScalarField2d field = (UniformScalarField2d)data;
                    double uy = (point.Latitude - latitude) / step.Latitude;
                    double uz = (point.Longitude - longitude) / step.Longitude;
                    // The first index moves along longitude (weighted by uz) and the second along
                    // latitude (weighted by uy). At the cell's corner, only Data[0, 0]
                    // contributes.
                    double result = field.Data[0, 0] * (1 - uy) * (1 - uz) +
                                    field.Data[1, 0] * (1 - uy) * (uz) +
                                    field.Data[0, 1] * (uy) * (1 - uz) +
                                    field.Data[1, 1] * (uy) * (uz);
                    return result.ToString("F2");
                }
                else if (data is UniformVector2dField2d)
                {
                    UniformVector2dField2d field = (UniformVector2dField2d)data;
                    double uy = (point.Latitude - latitude) / step.Latitude;
                    double uz = (point.Longitude - longitude) / step.Longitude;
                    Vector2d result = field.Data[0, 0] * (1 - uy) * (1 - uz) +
                                      field.Data[1, 0] * (1 - uy) * (uz) +
                                      field.Data[0, 1] * (uy) * (1 - uz) +
                                      field.Data[1, 1] * (uy) * (uz);
                    // Shows the interpolated vector's length, followed by its two components.
                    return String.Format("{0:F2} [{1:F2}, {2:F2}]",
                        result.Length, result.x, result.y);
                }
                else throw new Exception("Unknown data source type");
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Applies the cached palette for this data-source type, algorithm type and parameter, or
        /// the parameter's default palette when none is cached. It does nothing for algorithms
        /// without palettes, or when there is no parameter or source.
        /// </summary>
        private void UpdateAlgorithmSettings()
        {
            if (selectedParameter == null || dataSource == null) return;
            if (algorithm is IPaletteAlgorithm)
            {
                IPaletteAlgorithm palettesAlgorithm = algorithm as IPaletteAlgorithm;
                if (palettes.Contains(dataSource.GetType(), algorithm.GetType(), selectedParameter))
                {
                    palettesAlgorithm.PaletteDescription = palettes[dataSource.GetType(), algorithm.GetType(), selectedParameter];
                }
                else
                {
                    palettesAlgorithm.PaletteDescription = selectedParameter.PaletteDescription;
                }
            }
        }
        private void PaletteChanged(object sender, PaletteDescriptionChangeEventArgs e)
        {
            if (selectedParameter == null) return;
            if (algorithm is IPaletteAlgorithm)
            {
                IPaletteAlgorithm palettesAlgorithm = algorithm as IPaletteAlgorithm;
                PaletteDescription description = e.PaletteDescription;
                // A palette with Global min/max is replaced by the parameter's own description
                // before it is applied and cached.
                if (description.minmaxType == PaletteDescription.MinMaxType.Global)
                    description = selectedParameter.PaletteDescription;
                palettesAlgorithm.PaletteDescription = description;
                // Cached under the same key that UpdateAlgorithmSettings reads, so the palette
                // comes back when this combination is selected again.
                palettes[dataSource.GetType(), algorithm.GetType(), selectedParameter] =
                    description;
                requiredRebuild = true;
            }
        }
        /// <summary>
        /// Skips labels outside the view frustum. The test uses the absolute position, while the
        /// projection uses the position relative to the reference centre, matching the drawn
        /// geometry. Text starts 2 pixels right of the projected point, and only the rectangle's
        /// left and top are used.
        /// </summary>
        private void DrawTextLabel(DrawArgs drawArgs, TextLabel label)
        {
            Vector3 position = MathEngine.SphericalToCartesian(label.Y, label.X, radius);
            if (!drawArgs.WorldCamera.ViewFrustum.ContainsPoint(position))
                return;
            position = drawArgs.WorldCamera.Project(position - referenceCenter);
            Rectangle r = new Rectangle(
                    (int)position.X + 2,
                    (int)position.Y,
                    10, 10);

            // Use the DrawText method to write text at the given vector
            drawArgs.defaultDrawingFont.DrawText(null, label.Text, r.Left, r.Top,
                Color.FromArgb(200, 255, 255, 255));
        }
        /// <summary>
        /// Calling it a second time does nothing. The dialog's close handler is removed before the
        /// dialog is disposed, so PropertiesFormClosed does not run on it. The layer also disposes
        /// the data provider after removing its time context.
        /// </summary>
        public override void Dispose()
        {
            if (disposed)
                return;
            isInitialized = false;
            if (geometry != null)
            {
                geometry.Dispose();
                geometry = null;
            }
            if (propertiesDlg != null)
            {
                propertiesDlg.FormClosed -= PropertiesFormClosed;
                propertiesDlg.Dispose();
                propertiesDlg = null;
            }
            if (dataProvider != null)
            {
                timeControl.RemoveTimeContext(dataProvider);
                dataProvider.Dispose();
                dataProvider = null;
            }
            disposed = true;
        }
        public override string ToString()
        {
            if (selectedParameter != null)
                return selectedParameter.ToString();
            else return base.ToString();
        }
        public bool Disposed
        {
            get { return disposed; }
        }
        /// <summary>
        /// Dispose clears isInitialized, so a later Update initializes again and clears the
        /// disposed flag.
        /// </summary>
        public override void Initialize(DrawArgs drawArgs)
        {
            if (isInitialized)
                return;
            isInitialized = true;
            disposed = false;
        }
        /// <summary>
        /// The layer does not respond to selection clicks.
        /// </summary>
        public override bool PerformSelectionAction(DrawArgs drawArgs)
        {
            return false;
        }
        public override void Update(DrawArgs drawArgs)
        {
            if (!isInitialized) Initialize(drawArgs);
        }
        /// <summary>
        /// Replaces each vertex's X and Y, read as longitude and latitude in degrees, with
        /// Cartesian coordinates on the layer's sphere of the current radius.
        /// </summary>
        private void MakeSpherical(IList<Visualization.VertexTypes.PositionTexture> vertices)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                Visualization.VertexTypes.PositionTexture vertex = vertices[i];
                Vector3 point = MathEngine.SphericalToCartesian(vertex.Y, vertex.X, radius);
                vertex.X = point.X;
                vertex.Y = point.Y;
                vertex.Z = point.Z;
                // Writing the vertex back into the list is what stores the change when the vertex
                // type is a value type.
                vertices[i] = vertex;
            }
        }
        private void MakeSpherical(IList<Visualization.VertexTypes.PositionColor> vertices)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                Visualization.VertexTypes.PositionColor vertex = vertices[i];
                Vector3 point = MathEngine.SphericalToCartesian(vertex.Y, vertex.X, radius);
                vertex.X = point.X;
                vertex.Y = point.Y;
                vertex.Z = point.Z;
                vertices[i] = vertex;
            }
        }
        /// <summary>
        /// Same conversion as above, for vertices that also carry normal fields. Those fields are
        /// filled from a second SphericalToCartesian call at unit radius.
        /// </summary>
        private void MakeSpherical(IList<Visualization.VertexTypes.PositionNormalColor> vertices)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                Visualization.VertexTypes.PositionNormalColor vertex = vertices[i];
                Vector3 point = MathEngine.SphericalToCartesian(vertex.Y, vertex.X, radius);
                vertex.X = point.X;
                vertex.Y = point.Y;
                vertex.Z = point.Z;
                point = MathEngine.SphericalToCartesian(vertex.Y, vertex.X, 1.0f);
                vertex.Nx = point.X;
                vertex.Ny = point.Y;
                vertex.Nz = point.Z;
                vertices[i] = vertex;
            }
        }
        /// <summary>
        /// Adds one fixed Vector3 to the position of every vertex in a list, writing each modified
        /// vertex back into the list.
        /// </summary>
        class Offsetter
        {
            Vector3 offset;
            public Offsetter(Vector3 offset)
            {
                this.offset = offset;
            }
            public void Offset(IList<Visualization.VertexTypes.PositionTexture> vertices)
            {
                for (int i = 0; i < vertices.Count; i++)
                {
                    Visualization.VertexTypes.PositionTexture vertex = vertices[i];
                    vertex.X = vertex.X + offset.X;
                    vertex.Y = vertex.Y + offset.Y;
                    vertex.Z = vertex.Z + offset.Z;
                    vertices[i] = vertex;
                }
            }
            public void Offset(IList<Visualization.VertexTypes.PositionColor> vertices)
            {
                for (int i = 0; i < vertices.Count; i++)
                {
                    Visualization.VertexTypes.PositionColor vertex = vertices[i];
                    vertex.X = vertex.X + offset.X;
                    vertex.Y = vertex.Y + offset.Y;
                    vertex.Z = vertex.Z + offset.Z;
                    vertices[i] = vertex;
                }
            }
            public void Offset(IList<Visualization.VertexTypes.PositionNormalColor> vertices)
            {
                for (int i = 0; i < vertices.Count; i++)
                {
                    Visualization.VertexTypes.PositionNormalColor vertex = vertices[i];
                    vertex.X = vertex.X + offset.X;
                    vertex.Y = vertex.Y + offset.Y;
                    vertex.Z = vertex.Z + offset.Z;
                    vertices[i] = vertex;
                }
            }
        }
        protected override void OnPropertiesClick(object sender, EventArgs e)
        {
            ShowProperties();
        }
        /// <summary>
        /// Keeps a single dialog: a second request brings the open one to the front. A new dialog
        /// opens on tab 2 and reports edits through OnPropertyChanged.
        /// </summary>
        private void ShowProperties()
        {
            if (propertiesDlg != null)
            {
                propertiesDlg.BringToFront();
                return;
            }
            propertiesDlg = new PropertiesForm(this, algorithm, dataSource);
            propertiesDlg.SelectedTab = PropertiesForm.TabDataSource;
            propertiesDlg.OnPropertyChanged += new PropertiesForm.PropertyChangeDelegate(OnPropertyChanged);
            propertiesDlg.Show();
            propertiesDlg.FormClosed += new FormClosedEventHandler(PropertiesFormClosed);
        }

        /// <summary>
        /// Clearing the field lets the next properties request create a fresh dialog.
        /// </summary>
        private void PropertiesFormClosed(object sender, FormClosedEventArgs e)
        {
            propertiesDlg.FormClosed -= PropertiesFormClosed;
            propertiesDlg.Dispose();
            propertiesDlg = null;
        }
        /// <summary>
        /// Edits on tabs 1 or 2 request a rebuild and show "Building..." until the next geometry is
        /// swapped in. Other tabs are ignored.
        /// </summary>
        private void OnPropertyChanged(object obj, int tabIndex)
        {
            if (tabIndex == PropertiesForm.TabAlgorithm || 
                tabIndex == PropertiesForm.TabDataSource)
            {
                message = "Building...";
                requiredRebuild = true;
            }
        }
        #endregion
        #region IRenderableAtEarthSurface Members
        /// <summary>
        /// Compares before assigning, so only a real change requests a rebuild. The double value is
        /// stored as a float.
        /// </summary>
        public double SurfaceDrawingRadius
        {
            set {
                if (radius != value)
                    requiredRebuild = true;
                radius = (float)value;
            }
            get { return radius; }
        }
        public RenderPriority Priority
        {
            get { return RenderPriority; }
            set { RenderPriority = value; }
        }
        #endregion
        /// <summary>
        /// Signature used for the background build. BeginInvoke and EndInvoke move the work to the
        /// thread pool and return the built object.
        /// </summary>
        private delegate D3DCompositeGeometricObject BuildGeometricObjectDelegate(Device device, GeoRect visibleRect);
        /// <summary>
        /// Signature used for the background point lookup. Its result is a formatted string, or
        /// null.
        /// </summary>
        private delegate object ProcessWatchingHandler(GeoPoint p);
    }
}
