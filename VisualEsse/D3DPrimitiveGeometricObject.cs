using Microsoft.DirectX.Direct3D;

using VisualEsse.Visualization;

namespace VisualEsse
{
    /// <summary>
    /// This class provides a primitive geometric object to represent
    /// all visible graphics in Direct3D environment. Vertices and primitives are
    /// grouped together so that this object can be visualized. 
    /// </summary>
	public class D3DPrimitiveGeometricObject<Vertex>: PrimitiveGeometricObject<Vertex>, ID3DGeometricObject
	{
        /// <summary>
        /// Direct3D device to be used
        /// </summary>
        private Device device;

		/// <summary>
		/// Initializes a new instance of the <see cref="D3DPrimitiveGeometricObject<Vertex>"/> class
		/// </summary>
		/// <param name="device">The device used in drawing</param>
		internal D3DPrimitiveGeometricObject(Device device)
		{
			this.device = device;
            vertices = new D3DVertexArray<Vertex>(device);
            primitives = new D3DPrimitiveArray(device);
            textures = new D3DTextureArray(device);
		}

        /// <summary>
        /// Draws the primitives of this object (Direct3D)
        /// </summary>
		public void Draw()
		{
			D3DVertexArray<Vertex> vertexArray = (D3DVertexArray<Vertex>)vertices;
			VertexBuffer vbuffer = vertexArray.VertexBuffer;

			for (int i = 0; i < primitives.Count; i++)
			{
                D3DPrimitives currentPrimitive=(D3DPrimitives)primitives[i];

                if (currentPrimitive.Textured)
                {
					device.SetTexture(0, ((D3DTextureArray)textures).GetTexture(currentPrimitive.TextureID));
                    device.TextureState[0].ColorOperation = TextureOperation.SelectArg1;	
                    device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;	

                }
                else
                {
					device.SetTexture(0, null);
                }

                bool alphaBlendingWasEnabled=device.RenderState.AlphaBlendEnable;
                device.RenderState.AlphaBlendEnable = currentPrimitive.AlphaBlendingEnabled;

                device.Indices=currentPrimitive.IndexBuffer;
				device.SetStreamSource(0,vbuffer,0);
				device.VertexFormat=vertexArray.VertexFormat;

				device.DrawIndexedPrimitives(
                    currentPrimitive.D3DPrimitiveType,
                    0, 
                    0, 
                    vertexArray.VerticesNumber,	
                    0, 
                    currentPrimitive.NumberOfPrimitives);

                device.RenderState.AlphaBlendEnable = alphaBlendingWasEnabled;

                device.Indices=null;

            }
		}

        /// <summary>
        /// Releases the resources used by this instance
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
