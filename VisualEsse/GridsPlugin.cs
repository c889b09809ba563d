/*
 * Adds grid data layers to the globe and manages their control-panel items. At start-up, the
 * command line picks a file provider, a custom provider type or an empty web provider for the main
 * layer. The control panel gets a time control and an "Add Parameter..." link. When its form
 * closes with OK, a new layer is added. Each layer may get a tab keyed by its PersonalID, and
 * closing the tab removes and disposes that layer. Every layer created is kept in a list, so that
 * tearing down the control panel can dispose all of them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using VisualEsse.DataEngine;
using VisualEsse.Plugins;
using VisualEsse.UI;
using VisualEsse.Grids.UI;
using WorldWind;
using WorldWind.Camera;
using WorldWind.Renderable;
using RenderableObject = WorldWind.Renderable.RenderableObject;

namespace VisualEsse {
	/// <summary>
	/// Main class of the plugin
	/// </summary>
    [MenuBitmap("vesurf.png")]
    public sealed class GridsPlugin: PluginBase {
        #region Private fields

        /// <summary>
        /// The same key is used to add the hyperlink and later to find and remove it.
        /// </summary>
        private const string AddParameterButtonKey = "addGridParameter";
        private TimeControl timeControl;
        private AddParameterForm addParameterForm;
        /// <summary>
        /// Holds every layer created here, so that RemoveControlPanelItems can remove and dispose
        /// each one.
        /// </summary>
        private List<SurfaceDrawings> layers = new List<SurfaceDrawings>();

        #endregion

        #region Ctors

        public GridsPlugin():
            base("ESSE grid data display")
        {
        }

        #endregion

        #region PluginBase Members

        /// <summary>
        /// The base class takes the returned layer as the plugin's main renderable.
        /// </summary>
        protected override RenderableObject CreateMainRenderable() {
            DataProvider provider = CreateDataProvider();
            return CreateNewLayer(provider);
        }

        #endregion

        private DataProvider CreateDataProvider() {
            // If there is a command line argument then treat it as web response save name and create data provider around it
            if (CommandLineArgs.ContainsArg("")) {
                // Get data file name (if any was given)
                string fileName = CommandLineArgs[""][0];
                string providerClass = string.Empty;
                // "gdp" is checked before "GridDataProvider", so it wins when both are given.
                if (CommandLineArgs.ContainsArg("gdp")) {
				    providerClass = CommandLineArgs["gdp"][0];
			    } else if (CommandLineArgs.ContainsArg("GridDataProvider")) {
				    providerClass = CommandLineArgs["GridDataProvider"][0];
			    }
                // If there is no provider class then use a file provider created with the data file name
                if (providerClass == string.Empty) {
                    return CreateFileProvider(fileName);
				}
                return CreateCustomFileProvider(fileName, providerClass);
            } 
            
            // If no command line argument is given then create an empty web service provider
            return CreateWebProvider(null, null, null);
        }

        private DataProvider CreateFileProvider(string fileName) {
            return EsseResponseDataProvider.Create(fileName, PluginExtensions.HomeDirectory);
        }

        /// <summary>
        /// A provider name such as "My.Provider,MyAssembly" is split at the first comma into type
        /// "My.Provider" and assembly "MyAssembly". Without a comma, the type is looked up in the
        /// assembly of DataProvider.
        /// </summary>
        private DataProvider CreateCustomFileProvider(string fileName, string providerClass) {
            string providerType;
            string providerAssembly = typeof(DataProvider).Assembly.FullName;
            int commaPos = providerClass.IndexOf(',');
            if (commaPos != -1) {
                providerType = providerClass.Substring(0, commaPos);
                providerAssembly = providerClass.Substring(commaPos + 1);
            } else {
                providerType = providerClass;
            }
            // The type needs a constructor that takes the file name and the home directory. Any
            // object that is not a DataProvider becomes null through "as" and causes the exception
            // below.
            DataProvider provider = AppDomain.CurrentDomain.CreateInstanceAndUnwrap(
                providerAssembly,
                providerType,
                false,
				BindingFlags.CreateInstance,
                null,
                new object[] { fileName, PluginExtensions.HomeDirectory },
                CultureInfo.InvariantCulture,
                null,
                null)
                as DataProvider;
            if (provider == null) {
                throw new ArgumentException("Specified type is not derived from VisualEsse.DataProvider");
            }
            return provider;
        }

        /// <summary>
        /// The start-up path passes nulls, which selects the constructor that takes only the home
        /// directory. The form path passes all three values.
        /// </summary>
        private DataProvider CreateWebProvider(string dataServiceUrl, string resource, string dataSource) {
            if (dataServiceUrl == null) {
                return new EsseWebServiceDataProvider(PluginExtensions.HomeDirectory);
            } else {
                return new EsseWebServiceDataProvider(PluginExtensions.HomeDirectory, dataServiceUrl, resource, dataSource);
            }
        }

        /// <summary>
        /// Registers the layer in the list but does not add it to the scene. Callers either return
        /// it as the main renderable or call AddRenderableObject.
        /// </summary>
        private SurfaceDrawings CreateNewLayer(DataProvider provider) {
            SurfaceDrawings newLayer = new SurfaceDrawings(this, "ESSE grid data", provider, m_Application.WorldWindow);
            layers.Add(newLayer);
            return newLayer;
        }

        /// <summary>
        /// The tab key is the layer's PersonalID string, so RemoveLayerFromControlPanel can find
        /// the tab again with the same key.
        /// </summary>
        public GridParameterControlTab AddLayerToControlPanel(SurfaceDrawings layer) {
            GridParameterControlTab newTab =
                ControlPanel.AddControl(layer.PersonalID.ToString(), typeof(GridParameterControlTab)) as GridParameterControlTab;
            newTab.Layer = layer;
            newTab.Closed += new EventHandler(OnTabClosed);
            return newTab;
        }

        /// <summary>
        /// Drops the layer from the list, the scene and the panel before disposing it. Any
        /// exception along the way is swallowed, so later steps may be skipped.
        /// </summary>
        private void OnTabClosed(object sender, EventArgs e) {
            try {
                GridParameterControlTab tab = (GridParameterControlTab)sender;
                SurfaceDrawings layer = tab.Layer;
                layers.Remove(layer);
                RemoveRenderableObject(layer);
                RemoveLayerFromControlPanel(layer);
                layer.Dispose();
            } catch {
                // ignore exceptions
            }
        }

        /// <summary>
        /// Does nothing if no tab exists for the layer. The Closed handler is detached before
        /// removal, so the tab no longer calls back into OnTabClosed.
        /// </summary>
        public void RemoveLayerFromControlPanel(SurfaceDrawings layer) {
            if (ControlPanel.Contains(layer.PersonalID.ToString())) {
                GridParameterControlTab tab = (GridParameterControlTab)ControlPanel[layer.PersonalID.ToString()];
                tab.Closed -= OnTabClosed;
                ControlPanel.RemoveControl(layer.PersonalID.ToString());
            }
        }

        protected override void AddControlPanelItems() {
            timeControl = ControlPanel.ShowTimeControl();
            HyperlinkButton addLayer = (HyperlinkButton)ControlPanel.AddControl(AddParameterButtonKey, typeof(HyperlinkButton));
            addLayer.Text = "Add Parameter...";
            addLayer.ClientSize = new System.Drawing.Size(240, 20);
            addLayer.Click += new MouseEventHandler(OnAddLayer);
        }

        /// <summary>
        /// Only one form exists at a time. A second click brings the open form to the front, and
        /// FormClosed is hooked only when the form is created.
        /// </summary>
        private void OnAddLayer(object sender, MouseEventArgs e) {
            if (addParameterForm != null) {
                addParameterForm.Show();
                addParameterForm.Activate();
            } else {
                addParameterForm = new AddParameterForm();
                addParameterForm.Show();
                addParameterForm.FormClosed += new FormClosedEventHandler(addParameterForm_FormClosed);
            }
        }

        /// <summary>
        /// A layer is built only on OK, with a file or web provider chosen by the form's source
        /// type. The form is then disposed and the field cleared, so the next click creates a fresh
        /// form.
        /// </summary>
        private void addParameterForm_FormClosed(object sender, FormClosedEventArgs e) {
            if (addParameterForm != null) {
                if (addParameterForm.DialogResult == DialogResult.OK) {
                    SurfaceDrawings layer = null;
                    switch (addParameterForm.SourceType) {
                        case AddParameterForm.ParameterSourceType.File:
                            layer = CreateNewLayer(CreateFileProvider(addParameterForm.FileName));
                            break;
                        case AddParameterForm.ParameterSourceType.Web:
                            layer = CreateNewLayer(CreateWebProvider(addParameterForm.DataServiceUrl, addParameterForm.ResourceName, addParameterForm.DataSource));
                            break;
                    }
                    if (layer != null) {
                        AddRenderableObject(layer);
                    }
                }
                addParameterForm.Dispose();
                addParameterForm = null;
            }
        }


        /// <summary>
        /// Walks the layers from last to first, each inside its own try, so one failing layer does
        /// not stop the others from being removed. Failures are only traced.
        /// </summary>
        protected override void RemoveControlPanelItems() {
            ControlPanel.ReleaseTimeControl();
            timeControl = null;
            if (ControlPanel.Contains(AddParameterButtonKey)) {
                ControlPanel.RemoveControl(AddParameterButtonKey);
            }
            int i = layers.Count;
            while (--i >= 0) {
                try {
                    RemoveLayerFromControlPanel(layers[i]);
                    RemoveRenderableObject(layers[i]);
                    layers[i].Dispose();
                } catch (Exception e) {
                    System.Diagnostics.Trace.WriteLine("Exception on dispose: " + e.Message);
                }
            }
            layers.Clear();
        }

        /// <summary>
        /// Null before AddControlPanelItems runs and again after RemoveControlPanelItems.
        /// </summary>
        public TimeControl TimeControl {
            get { return timeControl; }
        }

        public override void Unload() {
            base.Unload();
        }
    }
}
