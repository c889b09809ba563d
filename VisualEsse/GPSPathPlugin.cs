using System;
using System.Windows.Forms;
using VisualEsse.DataEngine;
using VisualEsse.UI;
using WorldWind.Renderable;

namespace VisualEsse
{
    /// <summary>
    /// Shows a GPS track on the globe with the chosen ESSE parameter's value at each point. The
    /// panel (GPSPathForm) loads, pastes and exports the track; the shared data source control
    /// picks the parameter that the track's pins look up.
    /// </summary>
    [MenuBitmap("vegps.png")]
    public sealed class GPSPathPlugin : PluginBase
    {
        private GPSLayer layer;
        private DataProvider dataProvider;
        private DataSourceControl dataSourceControl;

        public GPSPathPlugin()
            : base("GPS Path")
        {
        }

        /// <summary>
        /// The layer is made with the first control-panel items, so that it holds the parameter
        /// the data source control chooses as soon as it is shown.
        /// </summary>
        private GPSLayer Layer
        {
            get
            {
                if (layer == null)
                    layer = new GPSLayer(pluginName, PluginExtensions.HomeDirectory, m_Application.WorldWindow.CurrentWorld);
                return layer;
            }
        }

        protected override Control CreateMainControl()
        {
            GPSPathForm form = new GPSPathForm();
            form.LoadFromFile += Layer.OnLoadFromFile;
            form.NewData += Layer.OnNewData;
            form.CopyToClipboard += Layer.OnCopyToClipboard;
            form.StartDragData += Layer.OnStartDragging;
            return form;
        }

        protected override RenderableObject CreateMainRenderable()
        {
            return Layer;
        }

        protected override void AddControlPanelItems()
        {
            if (dataProvider == null)
                dataProvider = new EsseWebServiceDataProvider(PluginExtensions.HomeDirectory);
            dataSourceControl = ControlPanel.ShowDataSourceControl();
            dataSourceControl.ParameterChanged += OnParameterChanged;
            dataSourceControl.DataProvider = dataProvider;
        }

        protected override void RemoveControlPanelItems()
        {
            if (dataSourceControl != null)
            {
                dataSourceControl.ParameterChanged -= OnParameterChanged;
                ControlPanel.RemoveDataSourceControl();
                dataSourceControl = null;
            }
        }

        public override void Unload()
        {
            base.Unload();
            if (dataProvider != null)
                dataProvider.Dispose();
        }

        private void OnParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            Layer.Parameters = new EsseParameterDescription[] { e.Parameter };
        }
    }
}
