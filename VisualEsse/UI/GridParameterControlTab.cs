/*
 * A control panel tab for one grid parameter that builds its child widgets only when a layer is
 * assigned. The Layer setter clears the tab, adds five widgets under fixed keys and wires their
 * events. A parameter change in the data source control updates the tab caption. A selection
 * change in either the surface or the algorithm widget rearranges the tab's controls. Until Layer
 * is set, every widget property below returns null.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using VisualEsse.DataEngine;

namespace VisualEsse.UI
{
  public sealed class GridParameterControlTab : ControlPanelTab
  {
    /// <summary>
    /// Keys under which AddControl registers each child widget, one key per widget.
    /// </summary>
    private const string AlgorithmControlKey = "EsseAlgorithmProperties";
    private const string SurfaceControlKey = "EsseSurfaceProperties";
    private const string DataSourceControlKey = "EsseDataSourceControl";
    private const string ProgressIndicatorKey = "EsseProgressIndicator";
    private const string ParameterValueWatcherKey = "EsseParameterValueWatcher";

    private VisualEsse.Plugins.SurfaceDrawings layer;
    private DataSourceControl dataSourceControl;
    private PropertiesWidget algorithmControl;
    private SurfaceDrawingPropertiesWidget surfaceControl;
    private ProgressIndicator progress;
    private ParameterWatcher parameterWatcher;
    /// <summary>
    /// innerTab is not read or written in this class.
    /// </summary>
    private ControlPanelTab innerTab;

    public GridParameterControlTab()
    {
    }

    public ParameterWatcher ParameterWatcher
    {
      get
      {
        return parameterWatcher;
      }
    }

    public DataSourceControl DataSourceControl
    {
      get
      {
        return dataSourceControl;
      }
    }

    public PropertiesWidget AlgorithmControl
    {
      get 
      { 
        return algorithmControl; 
      }
    }

    public SurfaceDrawingPropertiesWidget LayerControl
    {
      get
      {
        return surfaceControl;
      }
    }

    public ProgressIndicator ProgressIndicator
    {
      get 
      { 
        return progress; 
      }
    }

    public VisualEsse.Plugins.SurfaceDrawings Layer
    {
      get
      {
        return layer;
      }

      set
      {
        layer = value;

        // A null layer throws ArgumentNullException, and no widgets are built.
        if (layer == null)
        {
          throw new ArgumentNullException("Layer");
        }

        // Clearing first means assigning another layer rebuilds the widgets from scratch instead
        // of adding duplicates.
        Clear();
        dataSourceControl = (DataSourceControl)AddControl(DataSourceControlKey, typeof(DataSourceControl));
        surfaceControl = (SurfaceDrawingPropertiesWidget)AddControl(SurfaceControlKey, typeof(SurfaceDrawingPropertiesWidget));
        algorithmControl = (PropertiesWidget)AddControl(AlgorithmControlKey, typeof(PropertiesWidget));
        parameterWatcher = (ParameterWatcher)AddControl(ParameterValueWatcherKey, typeof(ParameterWatcher));
        progress = (ProgressIndicator)AddControl(ProgressIndicatorKey, typeof(ProgressIndicator));
        // The handlers are attached to the newly created widgets, so each rebuild wires only the
        // current set.
        dataSourceControl.ParameterChanged += new EventHandler<ParameterChangedEventArgs>(OnParameterChanged);
        surfaceControl.SelectedObjectChanged += new EventHandler(OnSelectedObjectChanged);
        algorithmControl.SelectedObjectChanged += new EventHandler(OnSelectedObjectChanged);
      }
    }
    
    /// <summary>
    /// Both the surface and algorithm widgets share this handler, so a change in either one re-lays
    /// out the tab.
    /// </summary>
    private void OnSelectedObjectChanged(object sender, EventArgs e)
    {
      RearrangeControls();
    }

    private void OnParameterChanged(object sender, ParameterChangedEventArgs e)
    {
      // With no parameter selected, the caption becomes a single space; otherwise it shows the
      // parameter's description.
      if (e.Parameter == null)
      {
        Caption = " ";
      }
      else 
      {
        Caption = e.Parameter.Description;
      }
    }
  }
}
