using System;

namespace VisualEsse
{
    /// <summary>
    /// A geometric object that can draw itself on a Direct3D device
    /// </summary>
    public interface ID3DGeometricObject
    {
        /// <summary>
        /// Draws the object
        /// </summary>
        void Draw();
    }
}
