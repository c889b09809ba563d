/*
 * Provides two screen-space overlay widgets for the WorldWind widget framework, drawn directly
 * with Direct3D. SimplePictureBox loads a texture as soon as its image path is set, then draws it
 * each frame as a quad tinted by its opacity. Loading a new path releases any earlier texture, and
 * Dispose releases the current one. HyperlinkButton draws a label, underlines its text, and routes
 * Click subscriptions to mouse-down.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using WorldWind;
using WorldWind.Widgets;
using Microsoft.DirectX.Direct3D;

namespace VisualEsse.UI
{
	/// <summary>
	/// Render draws nothing until an image path has been set and a texture has loaded.
	/// </summary>
	public class SimplePictureBox : InteractiveWidgetBase, IDisposable
	{ 
		private string m_ImagePath;
		/// <summary>
		/// Level-0 description of the current texture, refreshed on every load.
		/// </summary>
		private SurfaceDescription m_surfaceDescription;
		private Texture m_ImageTexture;		
		private byte m_Opacity = 255;
		private Sprite m_sprite;

		public string ImagePath
		{
			get{ return m_ImagePath; }
			set
			{
				m_ImagePath = value;
				LoadImage();
			}
		}

		public byte Opacity
		{
			get{ return m_Opacity; }
			set{ m_Opacity = value; }
		}

		protected void LoadImage()
		{
			// The earlier texture is disposed before the new load, so only one is held at a time.
			if(m_ImageTexture != null)
			{
				UnloadImage();
			}
			m_ImageTexture = ImageHelper.LoadTexture(m_ImagePath);
			m_surfaceDescription = m_ImageTexture.GetLevelDescription(0);
		}

		protected void UnloadImage()
		{
			// The null and Disposed checks make a second unload, or Dispose after unload, do
			// nothing.
			if(m_ImageTexture != null && !m_ImageTexture.Disposed)
			{
				m_ImageTexture.Dispose();
				m_ImageTexture = null;
			}
		}

		public override void Render(DrawArgs drawArgs)
		{
			if(Visible && m_ImageTexture != null)
			{
				drawArgs.device.SetTexture(0, m_ImageTexture);
				// Depth testing is off so scene geometry cannot hide the overlay.
				drawArgs.device.RenderState.ZBufferEnable = false;
				float x = AbsoluteLocation.X, y = AbsoluteLocation.Y;
				int width = size.Width, height = size.Height;
				// Vertex color is white with m_Opacity as alpha; with Modulate below, white leaves
				// texel colors unchanged.
				int color = Color.FromArgb( m_Opacity, 255, 255, 255 ).ToArgb();
				// Vertices run top-left, bottom-left, top-right, bottom-right, so the two strip
				// triangles cover the widget rectangle with the whole image.
				CustomVertex.TransformedColoredTextured[] verts = new CustomVertex.TransformedColoredTextured[ 4 ];
				verts[ 0 ].X = x; verts[ 0 ].Y = y; verts[ 0 ].Z = 0.0f;
				verts[ 0 ].Tu = 0.0f; verts[ 0 ].Tv = 0.0f;
				verts[ 0 ].Color = color;
				verts[ 1 ].X = x; verts[ 1 ].Y = y + height; verts[ 1 ].Z = 0.0f;
				verts[ 1 ].Tu = 0.0f; verts[ 1 ].Tv = 1.0f;
				verts[ 1 ].Color = color;
				verts[ 2 ].X = x + width; verts[ 2 ].Y = y; verts[ 2 ].Z = 0.0f;
				verts[ 2 ].Tu = 1.0f; verts[ 2 ].Tv = 0.0f;
				verts[ 2 ].Color = color;
				verts[ 3 ].X = x + width; verts[ 3 ].Y = y + height;
				verts[ 3 ].Tu = 1.0f; verts[ 3 ].Tv = 1.0f; verts[ 3 ].Z = 0.0f;
				verts[ 3 ].Color = color;
				drawArgs.device.VertexFormat = CustomVertex.TransformedColoredTextured.Format;
				drawArgs.device.SetTexture( 0, m_ImageTexture );
				drawArgs.device.TextureState[ 0 ].ColorOperation = TextureOperation.Modulate;
				drawArgs.device.DrawUserPrimitives( PrimitiveType.TriangleStrip, 2, verts );
			}
		}
		
		public void Dispose()
		{
			UnloadImage();
		}
	}

	public class HyperlinkButton : Label
	{
		#region Private Data Members
		/// <summary>
		/// Underline drawn below the text.
		/// </summary>
		protected Vector2[] line = new Vector2[2];
		#endregion

		#region Constructors
		/// <summary>
		/// Create a new hyperlink button.
		/// </summary>
		public HyperlinkButton()
		{
			// Change the default label color
			this.ForeColor = Color.FromArgb(160, 160, 255);
		}
		#endregion

		#region Overrides
		public override void Render(DrawArgs da)
		{
			if (!Visible)
				return;

			base.Render(da);

			// The underline sits 2 pixels above the bottom of the text rectangle and spans its
			// width.
			line[0].X = AbsoluteLocation.X;
			line[0].Y = AbsoluteLocation.Y + this.textRect.Height-2;

			line[1].X = line[0].X + this.textRect.Width;
			line[1].Y = line[0].Y;

			// Draw line
			Utilities.DrawLine(line,foreColor.ToArgb(), da.device);
		}
		#endregion

		#region Events
		/// <summary>
		/// Handlers attach to MouseDown, so Click fires on press, not release.
		/// </summary>
		public new event System.Windows.Forms.MouseEventHandler Click
		{
			add
			{
				this.MouseDown += value;
			}
			remove
			{
				this.MouseDown -= value;
			}
		}
		#endregion
	}
}
