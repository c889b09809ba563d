/*
 * Provides a reference-counted widget holder and a captioned panel pinned to the right edge of the
 * world window. The panel keys its controls by string. A control placed in a tab lives inside a
 * ControlPanelTab stored under the control key plus the "::__tab__" suffix. The indexer and
 * RemoveControl fall back to that tab key when the plain key is absent, so callers use one key
 * either way. Show methods add a control of a fixed type under a fixed key, and their counterparts
 * remove it by that key.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using WorldWind.Widgets;
using WorldWind;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using VisualEsse.Plugins;

namespace VisualEsse.UI
{
	/// <summary>
	/// Release decrements first and then reports whether references remain. For example, after one
	/// AddRef the count is 2, so Release returns true and then false.
	/// </summary>
	public class WidgetRef
	{
		int refs;
		IWidget widget;

		public WidgetRef( IWidget w )
		{
			widget = w;
			refs = 1;
		}

		public IWidget Widget
		{
			get
			{
				return widget;
			}
		}

		public int Refs
		{
			get
			{
				return refs;
			}
		}

		public void AddRef()
		{
			refs++;
		}

		public bool Release() // returns true if widget is still referenced after
		{
			return (--refs)>0;
		}
	}

	public class ControlPanel: ControlPanelContainer
	{
		public const string TimeControlKey = "EsseTimeControl";
		public const string ProgressIndicatorKey = "EsseProgressIndicator";
		public const string DataSourceControlKey = "EsseDataSourceControl";

		private WorldWindow worldWindow;
		protected Anchor anchor;

		private string tabKey = "::__tab__";

		protected TimeControl timeControl;
		protected DataSourceControl dataSourceControl;
		protected ProgressIndicator progressIndicator;

		/// <summary>
		/// The panel is 250 by 220 and starts 2 pixels from the right window edge. It moves down 60
		/// pixels for the toolbar and 140 for the position display, so Y is 200 when both are
		/// shown. The top margin grows by the header height so children start below the caption,
		/// and each window resize re-applies the right anchor.
		/// </summary>
		public ControlPanel(WorldWindow worldWindow)
		{
			this.worldWindow = worldWindow;
			Text = "VisualEsse";
			Size size = new Size(250, 220);
			TopMargin += HeaderHeight;
			Point loc = new Point(worldWindow.Width - size.Width - 2, 0);
			// there is toolbar
			if (World.Settings.ShowToolbar)
			{
				loc.Y += 60;
			}

			if (World.Settings.ShowPosition)
			{
				loc.Y += 140;
			}

			ClientLocation = loc;
			ClientSize = size;

			DrawArgs.RootWidget.ChildWidgets.Add(this);
			anchor = new Anchor(this, DrawArgs.RootWidget, AnchorStyles.Right);
			worldWindow.Resize += new EventHandler(OnWorldWindowResize);
		}

		public TimeControl ShowTimeControl()
		{
			return (TimeControl)this.InsertControl( 0, TimeControlKey, typeof(TimeControl) );
		}

		public void ReleaseTimeControl()
		{
			RemoveControl( TimeControlKey );
		}

		public ProgressIndicator ShowProgressIndicator()
		{
			return (ProgressIndicator)this.AddControl( ProgressIndicatorKey, typeof(ProgressIndicator) );
		}

		public void ReleaseProgressIndicator()
		{
			RemoveControl( ProgressIndicatorKey );
		}

		public DataSourceControl ShowDataSourceControl()
		{
			// The returned control is kept because ParameterChanged forwards subscriptions to it,
			// so this must run before anyone subscribes.
			return dataSourceControl = (DataSourceControl)this.AddControl( DataSourceControlKey, typeof(DataSourceControl) );
		}

		public void RemoveDataSourceControl()
		{
			RemoveControl( DataSourceControlKey );
		}

		/// <summary>
		/// The tab is added under key plus the suffix, given its caption and set to minimized or
		/// normal. The control is then added inside the tab and returned.
		/// </summary>
		public IWidget AddControlInTab( string tabName, string key, Type controlType, bool minimized )
		{
			ControlPanelTab tabControl = (ControlPanelTab)AddControl( key + tabKey, typeof(ControlPanelTab) );
			tabControl.Caption = tabName;
			if( minimized ) 
			{
				tabControl.Status = ControlPanelTab.ControlPanelTabStatus.Minimized;
			}
			else
			{
				tabControl.Status = ControlPanelTab.ControlPanelTabStatus.Normal;
			}
			return tabControl.AddControl( key, controlType );
		}

		public ControlPanelTab GetTabForControl( string key )
		{
			string tabKey = key + this.tabKey;
			return (ControlPanelTab)base[tabKey];
		}

		/// <summary>
		/// Direct controls are found first; any other key is read from the tab registered under key
		/// plus the suffix.
		/// </summary>
		public override IWidget this[string key]
		{
			get 
			{
				if( ContainsKey( key ) )
				{
					return base[key];
				}
				else
				{
					string tabKey = key + this.tabKey;
					return ((ControlPanelTab)base[tabKey])[key];
				}
			}
		}

		/// <summary>
		/// Returns true when there is neither a direct control nor a matching tab. Otherwise the
		/// control is removed from its tab. True is returned only when that leaves the tab empty,
		/// and the tab itself is then removed too; a tab that still holds controls gives false.
		/// </summary>
		public override bool RemoveControl(string key)
		{
			if ( ContainsKey( key ) )
			{
				return base.RemoveControl( key );
			}
			else
			{
				string tabKey = key + this.tabKey;
				if( ! ContainsKey( tabKey ) )
				{
					return true;
				}
				ControlPanelTab tabControl = (ControlPanelTab)this[tabKey];
				if( tabControl.RemoveControl( key ) && tabControl.Count == 0 )
				{
					base.RemoveControl( tabKey );
					return true; 
				}
				return false;
			}
		}

		string Text = "";

		Vector2[] outlineVerts = new Vector2[5];

		Color CaptionTextColor = Color.GhostWhite;
		Color HeaderColor = Color.FromArgb(120, Color.Coral);

		int HeaderHeight = 20;
		private Vector2[] OutlineVerts = new Vector2[5];
		private Vector2[] OutlineVertsHeader = new Vector2[5];

		/// <summary>
		/// Re-pins the panel to the right edge with a 2 pixel gap after each layout pass, keeping
		/// its Y.
		/// </summary>
		public override void RearrangeControls()
		{
			base.RearrangeControls();
			ClientLocation = new Point( worldWindow.Width - ClientSize.Width-2, ClientLocation.Y );
		}

		private void OnWorldWindowResize(object sender, EventArgs e)
		{
			anchor.Apply();
		}

		public event EventHandler<ParameterChangedEventArgs> ParameterChanged
		{
			add
			{
				this.dataSourceControl.ParameterChanged += value;
			}
			remove
			{
				this.dataSourceControl.ParameterChanged -= value;	
			}
		}

		/// <summary>
		/// Draws the header fill and the caption, 5 pixels in, then the body fill below the header,
		/// each outlined by a closed five-point line. Only then does the base draw the children on
		/// top.
		/// </summary>
		public override void Render(DrawArgs drawArgs)
		{
			if (!Visible)
				return;

			Point origin = AbsoluteLocation;

			WorldWind.Widgets.Utilities.DrawBox(origin.X, origin.Y,
				ClientSize.Width, HeaderHeight, 0, HeaderColor.ToArgb(), drawArgs.device);
			drawArgs.defaultDrawingFont.DrawText(null, Text,
				new Rectangle(origin.X +5, origin.Y, ClientSize.Width, HeaderHeight), DrawTextFormat.None,
				CaptionTextColor.ToArgb());

			OutlineVertsHeader[0].X = origin.X;
			OutlineVertsHeader[0].Y = origin.Y;
			OutlineVertsHeader[1].X = origin.X + ClientSize.Width;
			OutlineVertsHeader[1].Y = origin.Y;
			OutlineVertsHeader[2].X = origin.X + ClientSize.Width;
			OutlineVertsHeader[2].Y = origin.Y + HeaderHeight;
			OutlineVertsHeader[3].X = origin.X;
			OutlineVertsHeader[3].Y = origin.Y + HeaderHeight;
			OutlineVertsHeader[4].X = origin.X;
			OutlineVertsHeader[4].Y = origin.Y;

			WorldWind.Widgets.Utilities.DrawLine(OutlineVertsHeader, foreColor.ToArgb(), drawArgs.device);

			WorldWind.Widgets.Utilities.DrawBox(origin.X, origin.Y + HeaderHeight,
				ClientSize.Width, ClientSize.Height - HeaderHeight, 0, backgroundColor.ToArgb(), drawArgs.device);

			OutlineVerts[0].X = origin.X;
			OutlineVerts[0].Y = origin.Y + HeaderHeight;
			OutlineVerts[1].X = origin.X + ClientSize.Width;
			OutlineVerts[1].Y = origin.Y + HeaderHeight;
			OutlineVerts[2].X = origin.X + ClientSize.Width;
			OutlineVerts[2].Y = origin.Y + ClientSize.Height;
			OutlineVerts[3].X = origin.X;
			OutlineVerts[3].Y = origin.Y + ClientSize.Height;
			OutlineVerts[4].X = origin.X;
			OutlineVerts[4].Y = origin.Y + HeaderHeight;

			WorldWind.Widgets.Utilities.DrawLine(OutlineVerts, foreColor.ToArgb(), drawArgs.device);
			base.Render (drawArgs);
		}

		/// <summary>
		/// Checks only directly held keys, so a control that lives inside a tab is not found.
		/// </summary>
		public bool Contains( string controlKey )
		{
			return ContainsKey( controlKey );
		}
	}
}
