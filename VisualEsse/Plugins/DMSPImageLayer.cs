/*
 * Shows one DMSP satellite image over the globe, opened from a local file or a URL, or shown as a
 * preview. The image can come from the plugin's DMSPControl events (open, transparency, image
 * type, data request and cancel) or from the open dialog this layer creates. Every new data
 * provider is assigned through the DataProvider setter, which updates the control's display text
 * and proposes the image time. RecreateImagery rebuilds the image when the type, transparency or
 * radius changes. A 10-second timer polls a requested URL and puts a status message in a field
 * that Render draws as text.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using WorldWind;
using WorldWind.Renderable;
using WorldWind.Camera;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using EsseClientToolkit;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using VisualEsse.UI;

namespace VisualEsse.Plugins
{
	public class DMSPImageLayer : RenderableObject, IRenderableAtEarthSurface
	{
		/// <summary>
		/// The owner plugin; this layer uses its DMSPControl and ControlPanel.
		/// </summary>
		private DMSPPlugin dmspPlugin = null;
		
		protected string pluginDirectory;

		///<summary>Set when the layer is visible (true) or not (false)</summary>
		protected bool visible;
		protected bool isLoading;

		///<summary>THe radius of the world used in rendering.</summary>
		double worldRadius;
		/// <summary>
		/// Starts at 1.004 times the world radius (1004 for a radius of 1000) and is replaced
		/// through SurfaceDrawingRadius.
		/// </summary>
		double radius;

		public event EventHandler VisibilityChanged;
		
		/// <summary>
		/// Stops the IsOn assignment in the constructor from opening the dialog.
		/// </summary>
		protected bool firstTime = true;
		

		protected OrbitalDataProvider dataProvider = null;
		protected RenderableGeoImage image = null;
		/// <summary>
		/// Status text for Render; null or empty draws nothing.
		/// </summary>
		private string message = "";
		
		/// <summary>
		/// Toggled between Visible and Thermal, and used when a provider is rebuilt.
		/// </summary>
		protected ImageType imageType = ImageType.Visible;
		
		string dmspDataPath = Path.Combine(PluginExtensions.HomeDirectory, "F14200602210205.OIS.dods");
		
 /// <summary>
 /// Created on the first request and reused by later requests.
 /// </summary>
 System.Timers.Timer timerWaitForDMSP;
/// <summary>
/// Time waited so far, shown in the status message.
/// </summary>
System.TimeSpan waitTimeDMSP;
string waitURL;
		
		public DMSPImageLayer(DMSPPlugin plugin, string layerName, string pluginPath, WorldWindow worldWindow) : base(layerName)
		{
			dmspPlugin = plugin;
			worldRadius = worldWindow.CurrentWorld.EquatorialRadius;
			radius = worldRadius*1.0040;

			RenderPriority = RenderPriority.AtmosphericImages;

			this.pluginDirectory = pluginPath;
			try
			{
				// If the control is missing or a subscription throws, the error is shown and the
				// layer is still built without these handlers.
				this.dmspPlugin.DMSPControl.OpenDMSPClick += new EventHandler(dmspControl_OpenDMSPClick);
				this.dmspPlugin.DMSPControl.SwitchTransparency += new EventHandler(this.SwitchTransparency);
				this.dmspPlugin.DMSPControl.RequestForDMSP += new RequestForDMSPEventHandler (this.OnRequestForDMSP);
				this.dmspPlugin.DMSPControl.CancelRequestForDMSP += new CancelRequestForDMSPEventHandler(this.OnCancelRequestForDMSP);
				this.dmspPlugin.DMSPControl.ImageryTypeChanged += new EventHandler(this.dmspControl_ImageryTypeChanged);
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
			}
			
			// The setter with null clears the control's display text.
			DataProvider = null;
			this.image = null;

			// Runs the IsOn setter once with firstTime still true, so no dialog opens; later
			// assignments may open it.
			this.IsOn = base.IsOn;
		}

		#region Data source control
		
		private OrbitalDataProvider DataProvider {
			get {
				return this.dataProvider;
			}
			set {
				this.dataProvider = value;
				
				string display = "";
				if(dataProvider != null)
				{
					// Only providers whose image holds a DMSP image produce display text,
					// formatted as "time, properties".
					IDMSPImageContainer c = dataProvider.GetGeoMappedImage() as IDMSPImageContainer;
					if(c != null)
					{
						string s;
						System.DateTime dt;
						VisualEsse.DataEngine.DMSPImage.GetProperties(c.DMSPImage, out s, out dt);
						
						display = String.Format("{1}, {0}",s , dt.ToString());
						
						// Asks the shared time control whether to move the common time to the
						// image time.
						dmspPlugin.ControlPanel.ShowTimeControl().ProposeTime(dt, "DMSP Image", "Synchronize the common time with the DMSP image time?");
					}
				}
				dmspPlugin.DMSPControl.Display = display;
			}
		}

		void dmspControl_ImageryTypeChanged(object sender, EventArgs e)
		{
			// The sender must be the DMSPControl; any other sender makes the cast throw.
			VisualEsse.UI.DMSPControl sendingControl = (VisualEsse.UI.DMSPControl)sender;
			
			// Toggles its own value instead of reading the control's, then pushes the result back
			// to the control.
			if(this.imageType == ImageType.Visible)
				this.imageType = ImageType.Thermal;
			else
				this.imageType = ImageType.Visible;

			sendingControl.ImageType = imageType;
			this.RecreateImagery(false);
		}

		
		void OnCancelRequestForDMSP(object sender, CancelRequestForDMSPEventArgs e)
		{
			this.timerWaitForDMSP.Stop();
			
			// Null hides the status text.
			this.message = null;
		}
		
		void OnRequestForDMSP(object sender, RequestForDMSPEventArgs e)
		{			
			this.message = "Waiting for the DMSP data from " + e.URL + "...";
			
			// The 10000 ms timer is created once; each new request resets the URL and the elapsed
			// time and restarts it.
			if(timerWaitForDMSP == null)
			{
				timerWaitForDMSP = new System.Timers.Timer(10000);
				timerWaitForDMSP.Elapsed +=new System.Timers.ElapsedEventHandler(TryDMSPRequest);
			}
				waitURL = e.URL;
				waitTimeDMSP = new System.TimeSpan(0);
				timerWaitForDMSP.Start();
		}
		
		/// <summary>
		/// Runs on each tick. A response without an exception ends the wait, a WebException keeps
		/// it going, and any other error stops it. After three failed ticks the message shows
		/// 00:00:30.
		/// </summary>
		private void TryDMSPRequest(object sender, System.Timers.ElapsedEventArgs e)
		{
			waitTimeDMSP = waitTimeDMSP.Add(new System.TimeSpan(0, 0, 0, 0, (int)timerWaitForDMSP.Interval));
			try {
				System.Net.WebRequest wReq = System.Net.WebRequest.Create(waitURL);
				System.Net.WebResponse wResp = wReq.GetResponse();
				wResp.Close();
				message = "Requested DMSP data is available.";
				timerWaitForDMSP.Stop();
			}
			catch(System.Net.WebException) {
				message = "Waiting for the DMSP data from " + waitURL +
						"... Elapsed time: " + waitTimeDMSP.ToString();
			}
			catch(Exception caught) {
				timerWaitForDMSP.Stop();
				message = null;
				System.Windows.Forms.MessageBox.Show(
					"Request for the DMSP data is incorrect: "+caught.Message+"\n.It will be cancelled.",
					"Incorrect request for the DMSP data",
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Stop);
			}
		}
		
		
		/// <summary>
		/// Polls every 10 seconds for at most 60 seconds on the calling thread, leaving early if an
		/// abort is requested. The too-long message appears only if all six attempts, at counts 0
		/// to 50000, failed with WebException.
		/// </summary>
		void WaitForDMSP(object Url)
		{
			string url = (string)Url;
			System.Net.WebRequest wReq = System.Net.WebRequest.Create(url);
			
			int count = 0;
			for(int limit = 60*1000; count<limit; count += 10000)
			{
				if((System.Threading.Thread.CurrentThread.ThreadState & 
					System.Threading.ThreadState.AbortRequested) == System.Threading.ThreadState.AbortRequested)
					break;
					
				try {
					System.Net.WebResponse wResp = wReq.GetResponse();
					wResp.Close();
					break;
				} catch(System.Net.WebException) {
					message = "Waiting for the DMSP data from " + url
						+"... Elapsed time: "+(count/1000) + " sec";
				} catch(Exception e) {
					MessageBox.Show("Request for the DMSP data is incorrect: "+e.Message
					+"\n.It will be cancelled.", "Incorrect request for the DMSP data",
					MessageBoxButtons.OK, MessageBoxIcon.Stop);
					break;
				}
				
				System.Threading.Thread.Sleep(10000);
			}
			
			if(count >= 60*1000)
				MessageBox.Show("Wait for the DMSP data is too long.\nTry later.", "Request for the DMSP data",
				MessageBoxButtons.OK, MessageBoxIcon.Stop);
			
			message = "";
		}
		
		void dmspControl_OpenDMSPClick(object sender, EventArgs e)
		{
			OpenDMSPImage();
		}

		/// <summary>
		/// Releases the previous image and provider, then stores the URL as the path, so
		/// RecreateImagery and the next dialog use it.
		/// </summary>
		void OnOnlineDMSPOpenEvent(object sender, EventArgs e)
		{
			if(this.image != null)
			{
				this.image.Dispose();
				this.image = null;
				this.dataProvider.Dispose();
				this.DataProvider = null;
			}
			dmspDataPath = dialog.URL;
			this.DataProvider = new DMSPDataProvider(dialog.URL, PluginExtensions.HomeDirectory, imageType);
			this.image = (DMSPGeoMappedImage)this.dataProvider.GetGeoMappedImage();
		}

		/// <summary>
		/// A local open always resets the type to Visible on both the layer and the control.
		/// </summary>
		public void OnDMSPOpened(object sender, EventArgs e)
		{
			if(this.image != null)
			{
				this.image.Dispose();
				this.image = null;
				this.dataProvider.Dispose();
				this.DataProvider = null;
			}
			
			this.dmspDataPath = dialog.FileName;

			if(dmspDataPath != null)
			{
				this.dmspPlugin.DMSPControl.ImageType = this.imageType = ImageType.Visible;
				this.DataProvider = new LocalDMSPDataProvider(dmspDataPath, ImageType.Visible);
				this.image = (LocalDMSPGeoMappedImage)this.dataProvider.GetGeoMappedImage();
			}
		}
		
		/// <summary>
		/// Only a preview image is released here; images opened from a file or URL stay after the
		/// dialog closes.
		/// </summary>
		private void OnOpenDMSPDialogClosed(object sender, FormClosedEventArgs e)
		{
			dialog.Dispose();
			this.dialog = null;
			
			if(this.dataProvider is DMSPPreviewDataProvider)
			{
				this.image.Dispose();
				this.image = null;
				this.dataProvider.Dispose();
				this.DataProvider = null;
			}
		}

		/// <summary>
		/// The old image is disposed first, and the fields are replaced only on success; on failure
		/// both become null.
		/// </summary>
		private void OnPreviewDMSP(object sender, string url)
		{
			if(this.image != null)
			{
				this.image.Dispose();
				this.dataProvider.Dispose();
			}
			
			try {
				this.dmspPlugin.DMSPControl.ImageType = this.imageType = ImageType.Visible;
				this.DataProvider = new DMSPPreviewDataProvider(url);
				this.image = (RenderableGeoImage)this.dataProvider.GetGeoMappedImage();
			}
			catch(Exception ex) {
				this.DataProvider = null;
				this.image = null;
				MessageBox.Show(ex.Message, "Preview", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}
		#endregion
		
		#region IMapImageLayer Members

		/// <summary>
		/// The two DMSP items come before the base menu entries.
		/// </summary>
		public override void BuildContextMenu(ContextMenu menu)
		{
			MenuItem m = new MenuItem("Open DMSP image");
			menu.MenuItems.Add(m);
			m.Click += new EventHandler(this.OpenDMSPImage_Click);
			
			m = new MenuItem("Switch transparency");
			menu.MenuItems.Add(m);
			m.Click += new EventHandler(this.SwitchTransparency);
			
			base.BuildContextMenu(menu);
		}

		private void SwitchTransparency(object sender, EventArgs e)
		{
			this.RecreateImagery(true);
		}
		
		/// <summary>
		/// Keeps the transparency, inverting it when asked, reloads from the same path with the
		/// current type, and reapplies the radius. An image of neither type is left as it is.
		/// </summary>
		private void RecreateImagery(bool switchTransparency)
		{
			if(this.image == null)
				return;
			
			if(this.image is LocalDMSPGeoMappedImage)
			{
				// Transparent true with a switch request gives false; without one it stays true.
				bool prevTransparency = switchTransparency ? !this.image.Transparent : this.image.Transparent;
				this.image.Dispose();
				dataProvider.Dispose();
				
				DataProvider = new LocalDMSPDataProvider(dmspDataPath, imageType);
				this.image = (LocalDMSPGeoMappedImage)this.dataProvider.GetGeoMappedImage();
				
				((LocalDMSPGeoMappedImage)image).SurfaceDrawingRadius = this.radius;
				
				this.image.Transparent = prevTransparency;
			}
			else
			if(this.image is DMSPGeoMappedImage)
			{
				bool prevTransparency = switchTransparency ? !this.image.Transparent : this.image.Transparent;
				
				dataProvider.Dispose();
				DataProvider = new DMSPDataProvider(dmspDataPath, PluginExtensions.HomeDirectory, imageType);
				this.image = (DMSPGeoMappedImage)this.dataProvider.GetGeoMappedImage();
				
				((DMSPGeoMappedImage)image).SurfaceDrawingRadius = this.radius;
				
				this.image.Transparent = prevTransparency;
			}
			
			if(this.dmspPlugin.DMSPControl != null)
				this.dmspPlugin.DMSPControl.ImageType = imageType;
		}
			
		private void OpenDMSPImage_Click(object sender, EventArgs e)
		{
			OpenDMSPImage();
		}
		
		#endregion
		#region Object Properties

		private OpenDMSPImageDialog dialog;
		
		private void OpenDMSPImage()
		{
			if(this.dialog != null && this.dialog.IsDisposed)
			{
				dialog.Close();
				this.dialog = null;
			}
			
				if(this.dialog == null)
				{
					this.dialog = new OpenDMSPImageDialog();
					dialog.FileName = this.dmspDataPath;
					dialog.PreviewDMSPEvent += new OpenDMSPImageDialog.PreviewDMSPHandler(OnPreviewDMSP);
					dialog.FormClosed += new FormClosedEventHandler(this.OnOpenDMSPDialogClosed);
					dialog.DMSPOpenEvent += new EventHandler(OnDMSPOpened);
					dialog.OnlineDMSPOpenEvent += new EventHandler(OnOnlineDMSPOpenEvent);
				
					if(dmspDataPath.StartsWith("http://"))
					{
						dialog.ShowOnlineTab();
					}
					else
					{
						dialog.ShowLocalTab();
					}
					
					this.dialog.Show();
				}
				else
				{
					if(!this.dialog.Visible)
						this.dialog.Visible = true;
					
					this.dialog.Activate();
					
					if(dmspDataPath.StartsWith("http://"))
					{
						dialog.ShowOnlineTab();
					}
					else
					{
						dialog.ShowLocalTab();
					}
				}
		}
		
		/// <summary>
		/// VisibilityChanged fires only on a real change. Turning the layer on without a provider
		/// opens the dialog, except on the first assignment.
		/// </summary>
		public override bool IsOn 
		{
			get 
			{
				return visible;
			}
			set 
			{
				bool changed = !(this.visible == value);
				this.visible = value;
				if(changed && VisibilityChanged != null)
					VisibilityChanged(this, new EventArgs());

				
				if(!firstTime && visible && dataProvider == null)
				{
					OpenDMSPImage();
				}

				firstTime = false;
			}
		}

		///<summary>Layer event for renderering</summary>
		public override void Render(DrawArgs drawArgs)
		{
			// Nothing is drawn without a camera.
			if(drawArgs == null || drawArgs.WorldCamera == null)
				return;

			CameraBase camera = drawArgs.WorldCamera;
			Device device = drawArgs.device;
			
			device.TextureState[0].ColorOperation = TextureOperation.SelectArg2;
			device.VertexFormat = CustomVertex.PositionNormalColored.Format;			
		
			// Save the parent matrix
			Matrix parentMatrix = device.Transform.World;
			// Translates by the negative reference center, so the image is drawn relative to the
			// camera's reference point; the parent matrix is restored afterwards.
			device.Transform.World = Matrix.Translation(-PluginExtensions.GetReferenceCenter(camera));

			// Fog and depth testing are off while the image and text are drawn. Fog is restored to
			// its saved state, and the depth buffer is turned back on.
			bool fogenabled = device.RenderState.FogEnable;
			device.RenderState.FogEnable = false;
			device.RenderState.ZBufferEnable = false;
			
			if(image != null)
				image.Render(drawArgs);
				
			// The status text is drawn at (10, 50) in screen pixels.
			if(message != null && message != string.Empty)
				drawArgs.defaultDrawingFont.DrawText(null, message, 10, 50, Color.Chartreuse);
			
			device.Transform.World = parentMatrix;
			device.RenderState.FogEnable = fogenabled;
			device.RenderState.ZBufferEnable = true;
		}
		
		/// <summary>
		/// The provider is released through the setter, so the control's display text is also
		/// cleared.
		/// </summary>
		public override void Dispose()
		{
			isInitialized = false;

			if(this.dataProvider != null)
			{
				this.dataProvider.Dispose();
				DataProvider = null;
			}
			
			if(this.image != null)
			{
				this.image.Dispose();
				this.image = null;
			}
		}


		/// <summary>
		/// Initializes the image at most once, until Dispose clears the flag.
		/// </summary>
		public override void Initialize(DrawArgs drawArgs)
		{
			if(isInitialized)
				return;
			
			if(this.image != null)
				image.Initialize(drawArgs);

			isInitialized = true;
		}


		public override bool PerformSelectionAction(DrawArgs drawArgs)
		{
			return false;
		}


		/// <summary>
		/// Update triggers Initialize lazily on the first frame.
		/// </summary>
		public override void Update(DrawArgs drawArgs)
		{
			if(!isInitialized)
				Initialize(drawArgs);
		}

		#endregion

		#region IMapImageLayer Members
		
		/// <summary>
		/// Setting a different radius rebuilds the image at that radius; the same value does
		/// nothing. PluginBase sets this for each registered surface layer.
		/// </summary>
		public double SurfaceDrawingRadius
		{
			get
			{
				return radius;
			}
			set
			{
				bool changed = !(radius == value);
				radius = value;
				if(changed)
					this.RecreateImagery(false);
			}
		}
		#endregion

		#region IRenderable Members
		/// <summary>
		/// PluginBase's UpdateLayersPriorities writes 601 and up into the layer's RenderPriority
		/// through this property.
		/// </summary>
		public RenderPriority Priority {
			get {
					return this.RenderPriority;
			}
			set {
				this.RenderPriority = value;
			}
		}

		#endregion
	}
}
