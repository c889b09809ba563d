/*
 * Lets the user pick a DMSP image from local folders or online catalogs named in settings, each
 * source on its own tab with a list, a Preview button and an Open button. Preview passes the
 * selected image's URI to PreviewDMSPEvent handlers. Open on the local tab stores that URI in
 * FileName and raises DMSPOpenEvent; on the online tab it raises OnlineDMSPOpenEvent, and the
 * handler reads URL. Exceptions thrown by open handlers become an error message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VisualEsse.DMSP.Properties;
using VisualEsse.OrbitalCatalog;

namespace VisualEsse.UI
{
	/// <summary>
	/// Chooses a DMSP image: the local tab lists the LocalDMSPFolders, the online tab the THREDDS
	/// catalogs of DMSPCatalogs. Preview shows the swath footprint, Open opens the image.
	/// </summary>
	public class OpenDMSPImageDialog : Form
	{
		public delegate void PreviewDMSPHandler(object sender, string url);

		public event PreviewDMSPHandler PreviewDMSPEvent;
		public event EventHandler DMSPOpenEvent;
		public event EventHandler OnlineDMSPOpenEvent;

		private TabControl tabs = new TabControl();
		private TabPage localTab = new TabPage("Local");
		private TabPage onlineTab = new TabPage("Online");
		private System.Windows.Forms.ListBox localList = new System.Windows.Forms.ListBox();
		private System.Windows.Forms.ListBox onlineList = new System.Windows.Forms.ListBox();
		private string fileName;

		public OpenDMSPImageDialog()
		{
			Text = "Open DMSP Image";
			ClientSize = new System.Drawing.Size(420, 300);
			tabs.Dock = DockStyle.Fill;
			tabs.TabPages.Add(localTab);
			tabs.TabPages.Add(onlineTab);
			Controls.Add(tabs);
			// Each tab gets a delegate that returns the URI to preview and a handler for Open.
			// Both run only with an item selected, so the casts here always see a selected item.
			Fill(localTab, localList, delegate { return ((DMSPImageDescription)localList.SelectedItem).URI; },
				delegate { fileName = ((DMSPImageDescription)localList.SelectedItem).URI; Raise(DMSPOpenEvent); });
			Fill(onlineTab, onlineList, delegate { return URL; }, delegate { Raise(OnlineDMSPOpenEvent); });
			foreach (string folder in Settings.Default.LocalDMSPFolders)
				List(localList, new LocalDMSPCatalog(folder).GetCompleteList());
			// Each online catalog is read in its own try, so a catalog that throws is only traced
			// and the rest still fill the list.
			foreach (string catalog in Settings.Default.DMSPCatalogs)
			{
				try
				{
					List(onlineList, new DMSPThreddsXmlCatalog(catalog).GetCompleteList());
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("DMSP catalog " + catalog + ": " + ex.Message);
				}
			}
		}

		/// <summary>Path of the local image to open.</summary>
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		/// <summary>OPeNDAP URL of the chosen online image.</summary>
		public string URL
		{
			// Null when nothing on the online tab is selected.
			get { return onlineList.SelectedItem == null ? null : ((DMSPImageDescription)onlineList.SelectedItem).URI; }
		}

		public void ShowLocalTab()
		{
			tabs.SelectedTab = localTab;
		}

		public void ShowOnlineTab()
		{
			tabs.SelectedTab = onlineTab;
		}

		delegate string Selection();

		private void Fill(TabPage tab, System.Windows.Forms.ListBox list, Selection selection, EventHandler open)
		{
			list.Dock = DockStyle.Fill;
			list.DisplayMember = "Name";
			Button preview = new Button(), openButton = new Button();
			preview.Text = "Preview";
			openButton.Text = "Open";
			preview.Dock = openButton.Dock = DockStyle.Bottom;
			preview.Click += delegate
			{
				if (list.SelectedItem != null && PreviewDMSPEvent != null)
					PreviewDMSPEvent(this, selection());
			};
			openButton.Click += delegate(object sender, EventArgs e)
			{
				if (list.SelectedItem != null)
					open(sender, e);
			};
			tab.Controls.Add(list);
			tab.Controls.Add(preview);
			tab.Controls.Add(openButton);
		}

		private void List(System.Windows.Forms.ListBox list, IList<IGeoMappedImageDescription> images)
		{
			foreach (IGeoMappedImageDescription image in images)
				list.Items.Add(image);
		}

		/// <summary>A file or server that cannot be read ends in a message.</summary>
		private void Raise(EventHandler handler)
		{
			// Handlers that open the image run inside the try, so a failure while opening shows
			// its message in a box titled with the form's caption instead of escaping the click.
			try
			{
				if (handler != null)
					handler(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}
	}
}
