/*
 * A plugin whose main renderable is a DMSPImageLayer rooted at the plugin home directory. It adds
 * a DMSPControl in its own control panel tab, and closing that tab hides the main control. On
 * removal the control is taken out only while its tab is still present, and the reference is then
 * dropped.
 */
using System;
using System.Windows.Forms;
using VisualEsse;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using VisualEsse.Plugins;
using VisualEsse.UI;
using WorldWind;
using WorldWind.Camera;
using WorldWind.Renderable;
using WorldWind.PluginEngine;

namespace VisualEsse
{
    [MenuBitmap("vedmsp.png")]
    public class DMSPPlugin : PluginBase
    {
        private const string DMSPControlKey = "DMSPControl";
        private DMSPControl dmspControl;

        #region Construction 

        public DMSPPlugin()
            : base("DMSP images")
        {
        }

        #endregion

        #region Plugin construction and destruction

        protected override RenderableObject CreateMainRenderable()
        {
            return new DMSPImageLayer(this, "DMSP Images", PluginExtensions.HomeDirectory, m_Application.WorldWindow);
        }

        protected override void AddControlPanelItems()
        {
            dmspControl = (DMSPControl)ControlPanel.AddControlInTab("DMSP Image", DMSPControlKey, typeof(DMSPControl), false);
            // Looks up the tab by the same string that DMSPControlKey holds.
            ControlPanelTab tab = ControlPanel.GetTabForControl("DMSPControl");
            tab.Closed += new EventHandler(tab_Closed);
        }

        void tab_Closed(object sender, EventArgs e)
        {
            base.MainControl.Visible = false;
        }

        protected override void RemoveControlPanelItems()
        {
            // The tab's key is the control key with "::__tab__" appended. The cast assumes
            // ControlPanel is a ControlPanelContainer.
            if (ControlPanel.Contains(DMSPControlKey + "::__tab__"))
            {
                ((ControlPanelContainer)ControlPanel).RemoveControl(DMSPControlKey);
            }

            dmspControl = null;
        }

        /// <summary>
        /// This is null before AddControlPanelItems runs and after RemoveControlPanelItems.
        /// </summary>
        public DMSPControl DMSPControl
        {
            get { return dmspControl; }
        }

        #endregion

    }
}
