/*
 * A push button that draws an image texture centred in its area, on top of whatever PushButtonBase
 * renders. Setting ImagePath loads the texture at once and caches its level-0 description, which
 * Render uses to place the image. Render draws a screen-space textured quad with alpha blending,
 * and Dispose releases the texture after the base cleanup.
 */
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Windows.Forms;
 
namespace VisualEsse.UI
{
    public class ImagePushButton:
    PushButtonBase
    {
        #region Private Variables

        private string m_ImagePath;
        private SurfaceDescription m_surfaceDescription;
        private Texture m_ImageTexture;

        #endregion

        #region Image Properties

        public string ImagePath
        {
            get
            {
                return m_ImagePath;
            }
            set
            {
                m_ImagePath = value;
                // Every assignment reloads, even when the path is the same.
                LoadImage();
            }
        }

        #endregion

        #region Image Loading
        protected void LoadImage()
        {
            // The previous texture is disposed before it is replaced.
            if (m_ImageTexture != null)
            {
                UnloadImage();
            }
            m_ImageTexture = WorldWind.ImageHelper.LoadTexture(m_ImagePath);
            // The image size is cached here so Render needs no per-frame query.
            m_surfaceDescription = m_ImageTexture.GetLevelDescription(0);
        }

        protected void UnloadImage()
        {
            if (m_ImageTexture != null)
            {
                if (!m_ImageTexture.Disposed)
                {
                    m_ImageTexture.Dispose();
                    m_ImageTexture = null;
                }
            }
        }
        #endregion

        public override void Render(WorldWind.DrawArgs drawArgs)
        {
            base.Render(drawArgs);

            if (Visible && m_ImageTexture != null)
			{
				// Centres the image. Example: a 40 px wide button with a 32 px image gives left =
				// X + 4. An image larger than the button gets a negative offset and extends past
				// it.
				int left = AbsoluteLocation.X + (this.size.Width - m_surfaceDescription.Width) / 2;
				int top = AbsoluteLocation.Y + (this.size.Height - m_surfaceDescription.Height) / 2;
				int width = m_surfaceDescription.Width;
				int height = m_surfaceDescription.Height;
				
				int curColor =
					Color.FromArgb( 255, 255, 255, 255 ).ToArgb();

				CustomVertex.TransformedTextured[] vertices = new CustomVertex.TransformedTextured[4];
				// The vertices are in triangle-strip order: top-left, bottom-left, top-right,
				// bottom-right. That makes two triangles covering the rectangle.
				vertices[0] = new CustomVertex.TransformedTextured( left, top, 0.0f, 1.0f, 0.0f, 0.0f );
				vertices[1] = new CustomVertex.TransformedTextured( left, top+height, 0.0f, 1.0f, 0.0f, 0.99f );
				vertices[2] = new CustomVertex.TransformedTextured( left+width, top, 0.0f, 1.0f, 0.99f, 0.0f );
				vertices[3] = new CustomVertex.TransformedTextured( left+width, top+height, 0.0f, 1.0f, 0.99f, 0.99f );
				for ( int i = 0; i < 4; i++ )
				{
					vertices[i].Rhw = 1.0f;
				}
				
				// With the Z buffer off, the quad is not hidden by depth already written by the
				// globe.
				drawArgs.device.RenderState.ZBufferEnable = false;
				drawArgs.device.VertexFormat = CustomVertex.TransformedTextured.Format;
				drawArgs.device.SetTexture( 0, m_ImageTexture );
				drawArgs.device.TextureState[0].ColorOperation = TextureOperation.Modulate;
				drawArgs.device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
                // Source-alpha over inverse-source-alpha blending mixes the image with the pixels
                // behind it by its alpha.
                drawArgs.device.RenderState.SourceBlend = Blend.SourceAlpha;
                drawArgs.device.RenderState.AlphaBlendEnable = true;
                drawArgs.device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
                drawArgs.device.DrawUserPrimitives( PrimitiveType.TriangleStrip, 2, vertices );
			}
        }

        public override void Dispose()
        {
            base.Dispose();
            UnloadImage();
        }
    }
}
