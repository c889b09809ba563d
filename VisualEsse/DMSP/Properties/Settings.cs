using System.IO;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;

namespace VisualEsse.DMSP.Properties
{
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

		public static Settings Default {
			get {
				return defaultInstance;
			}
		}

#region Settings loaded
		public Settings()
		{
			this.SettingsLoaded += new SettingsLoadedEventHandler(Settings_SettingsLoaded);
		}
		void Settings_SettingsLoaded(object sender, SettingsLoadedEventArgs e)
		{
			if (LocalDMSPFolders == null) {
				LocalDMSPFolders = new StringCollection();
			}
			if (DMSPCatalogs == null) {
				DMSPCatalogs = new StringCollection();
			}
			if (LocalDMSPFolders.Count == 0) {
				LocalDMSPFolders.Add(Path.Combine(PluginExtensions.HomeDirectory, "DMSP"));
			}
		}
#endregion

		[UserScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		public System.Collections.Specialized.StringCollection LocalDMSPFolders {
			get {
				return ((System.Collections.Specialized.StringCollection)(this["LocalDMSPFolders"]));
			}
			set {
				this["LocalDMSPFolders"] = value;
			}
		}

		[UserScopedSettingAttribute()]
		[DebuggerNonUserCode()]
		public System.Collections.Specialized.StringCollection DMSPCatalogs {
			get {
				return ((System.Collections.Specialized.StringCollection)(this["DMSPCatalogs"]));
			}
			set {
				this["DMSPCatalogs"] = value;
			}
		}

		private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e)
		{
		}

		private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
	}
}
