using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.IO;
using WorldWind;
using WorldWind.Widgets;


namespace VisualEsse.UI
{
	/// <summary>
	/// Drop down selection box
	/// </summary>
	public class ComboBox : CompositeWidget
	{
		public event EventHandler SelectedIndexChanged;
		public event EventHandler SelectedItemChanged;

		protected string pluginDir;
		protected Microsoft.DirectX.Direct3D.Font fontItem;
		protected ListBox listBox;
		protected ImagePushButton buttonDropDown;
		protected int left = 4;
		protected int right = 4;
		protected int maxDropDownHeight = 100;
		protected int height = 22;

		protected int colorBorder = Color.GhostWhite.ToArgb();
		protected int colorBackground = Color.FromArgb(50, 0, 0, 0).ToArgb();
		protected int colorText = Color.White.ToArgb();

		protected Color colorlbBorder = Color.Gray;
		protected Color colorlbBackground = Color.FromArgb(200, 20, 20, 80);

		Vector2[] outlineVerts = new Vector2[5];
	
		/// <summary>
		/// Default constructor - Create ComboBox widget
		/// </summary>
		public ComboBox()
			: base()
		{
			pluginDir = PluginExtensions.HomeDirectory;

			InitializeControls();
		}

		/// <summary>
		/// Initializes child widgets on this control
		/// </summary>
		/// <remarks>
		/// Creates a ListBox widget named "listBox".
		/// Creates an ImagePushButton widget named "buttonDropDown".
		/// Adds a delegate for the dropdown click event.
		/// </remarks>
		private void InitializeControls()
		{
			listBox = new ListBox();
			listBox.Visible = false;
			listBox.BackgroundColor = colorlbBackground;
			listBox.BorderColor = colorlbBorder;
			
			SetupListBox();

			// should be able to use AddControl instead, this will require this project to use
			// WorldWind as a reference instead. this might end up conflicting with other plugins using
			// the embedded WorldWind that WorldWind.exe uses, however.
			AddChildWidget(listBox);

			buttonDropDown = new ImagePushButton();
			buttonDropDown.ImagePath = Path.Combine(pluginDir, "cbdropdown.png");
			buttonDropDown.ClientSize = new Size(height, height);
			buttonDropDown.ClientLocation = new Point(ClientSize.Width - height, 0);

			AddChildWidget(buttonDropDown);

			buttonDropDown.Click += new EventHandler(OnDropDownClick);
			listBox.SelectedItemChanged += new EventHandler(OnListBoxSelectedItemChanged);
			listBox.SelectedIndexChanged += new EventHandler(OnListBoxSelectedIndexChanged);
			listBox.ItemClicked += new EventHandler(OnListBoxItemClicked);
		}

		/// <summary>
		/// This is needed because, if they mouse wheel vigorously throughout the scroll bar area
		/// when a user has it open as well as the listbox, it won't close.  
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnListBoxItemClicked(object sender, EventArgs e)
		{
			CloseUp();
		}

		/// <summary>
		/// Called when ListBox selected index changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, null);
		}

		/// <summary>
		/// Called when ListBox selected item changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnListBoxSelectedItemChanged(object sender, EventArgs e)
		{
			if (SelectedItemChanged != null)
				SelectedItemChanged(this, null);
		}

		/// <summary>
		/// Start the process of closing the ListBox
		/// </summary>
		void CloseUp()
		{
			listBox.Visible = false;
			base.ClientSize = new Size(ClientSize.Width, height);
			try
			{
				if (SelectedItemChanged != null)
					SelectedItemChanged(this, new EventArgs());
			}
			finally
			{
				buttonDropDown.Checked = false;
			}

		}

		/// <summary>
		/// Called when the drop down button is clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnDropDownClick(object sender, EventArgs e)
		{
			if (buttonDropDown.Checked)
			{
				CloseUp();
				return;
			}
		
			SetupListBox();
			listBox.Visible = true;
			buttonDropDown.Checked = true;
		}

		/// <summary>
		/// Maximum drop down height
		/// </summary>
		public int DropDownHeight
		{
			get { return maxDropDownHeight; }
			set
			{
				maxDropDownHeight = value;
			}
		}


		/// <summary>
		/// Get the ListBox items collection
		/// </summary>
		public ListBox.ListBoxCollection Items
		{
			get { return listBox.Items; }
		}

		/// <summary>
		/// Get or set the selected index
		/// </summary>
		public int SelectedIndex
		{
			get { return listBox.SelectedIndex; }
			set { listBox.SelectedIndex = value; }
		}

		/// <summary>
		/// Retrieve the selected item
		/// </summary>
		public object SelectedItem
		{
			get { return listBox.SelectedIndex < 0 ? null : listBox.SelectedItem; }
		}

		/// <summary>
		/// Initialize the ListBox location and size, and positions in relation to the combobox.
		/// </summary>
		private void SetupListBox()
		{
			listBox.ClientLocation = new Point(0, ClientSize.Height + 1);
			int height = listBox.GetControlHeight(listBox.Items.Count > 0 ?  listBox.Items.Count : 1);
			if (height > maxDropDownHeight)
				height = maxDropDownHeight;
			listBox.ClientSize = new Size(ClientSize.Width, height);
		}
		
		/// <summary>
		/// Renders the button, ListBox, and anything else by order
		/// of construction to the combobox, on screen.
		/// </summary>
		/// <param name="da"></param>
		public override void Render(DrawArgs da)
		{
			if (!Visible) return;

			if (fontItem == null)
				fontItem = da.defaultDrawingFont;

			Rectangle rect = new Rectangle(AbsoluteLocation.X + left, AbsoluteLocation.Y, ClientSize.Width - height - right, height);

			// Draw Border
			WorldWind.Widgets.Utilities.DrawBox(AbsoluteLocation.X, AbsoluteLocation.Y, this.ClientSize.Width - height, ClientSize.Height,0.0f, colorBackground, da.device);
			outlineVerts[0].X = AbsoluteLocation.X;
			outlineVerts[0].Y = AbsoluteLocation.Y;
			outlineVerts[1].X = AbsoluteLocation.X + ClientSize.Width;
			outlineVerts[1].Y = AbsoluteLocation.Y;
			
			outlineVerts[2].X = AbsoluteLocation.X + ClientSize.Width;
			outlineVerts[2].Y = AbsoluteLocation.Y + ClientSize.Height;
			outlineVerts[3].X = AbsoluteLocation.X;
			outlineVerts[3].Y = AbsoluteLocation.Y + ClientSize.Height;
			outlineVerts[4] = outlineVerts[0];

			WorldWind.Widgets.Utilities.DrawLine(outlineVerts, colorBorder, da.device);

			// Draw Text
			if (SelectedIndex >= 0)
				fontItem.DrawText(null, SelectedItem.ToString(), rect, DrawTextFormat.Left | DrawTextFormat.VerticalCenter, colorText);

			// Draw children
			base.Render(da);
		}

		/// <summary>
		/// Free allocated resources
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// Get or set the current client size
		/// </summary>
		public override Size ClientSize
		{
			get
			{
				return base.ClientSize;
			}
			set
			{
				value.Height = height;
				base.ClientSize = value;
				SetupListBox();
				buttonDropDown.ClientLocation = new Point(ClientSize.Width - height, 0);
			}
		}

		/// <summary>
		/// Called when the mouse down event is sent to this widget
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public override bool OnMouseDown(MouseEventArgs e)
		{
			if (IsPointInClientArea(e.X, e.Y))
			{
				if (base.OnMouseDown(e) && !IsPointInChild(e.X, e.Y))
				{
					// user clicked outside the drop down area, yet within combo box area.
					if (buttonDropDown.Checked)
						CloseUp();
				}
				return true;
			}

			return base.OnMouseDown(e);
		}

		/// <summary>
		/// Called when the mouse up event is sent to this widget
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public override bool OnMouseUp(MouseEventArgs e)
		{
			if (IsPointInClientArea(e.X, e.Y))
				return true;

			return base.OnMouseUp(e);
		}

		/// <summary>
		/// Called when Keydown is issued.  We check for the Escape key.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public override bool OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				if (buttonDropDown.Checked)
				{
					e.Handled = true;
					CloseUp();
					return true;
				}
			}
			return base.OnKeyDown(e);
		}

	}
}
