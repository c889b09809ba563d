using System;
using System.Collections.Generic;

using Microsoft.DirectX.Direct3D;

using VisualEsse.Visualization;

namespace VisualEsse
{
    /// <summary>
    /// Represents a texture array in Direct3D graphical environment
    /// </summary>
    public class D3DTextureArray : TextureArray
    {
        /// <summary>
        /// Direct3D device to be used
        /// </summary>
        private Device device;

        /// <summary>
        /// The textures of this array
        /// </summary>
        private List<Texture> textures = new List<Texture>();

        /// <summary>
        /// Initializes a new instance of the <see cref="D3DTextureArray"/> class
        /// </summary>
        /// <param name="device">Direct3D device to be used</param>
        public D3DTextureArray(Device device)
        {
            this.device = device;
        }

        /// <summary>
        /// Returns the texture with the given index
        /// </summary>
        public Texture GetTexture(int index)
        {
            return textures[index];
        }

        /// <summary>
        /// Releases the resources used by this instance
        /// </summary>
        public override void Dispose()
        {
            foreach (Texture texture in textures)
            {
                texture.Dispose();
            }
            textures.Clear();
        }
    }
}
