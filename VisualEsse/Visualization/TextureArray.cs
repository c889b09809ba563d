using System;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// This class is a base class for cross platform texture arrays. Primitives refer to
    /// the textures by their index (see <see cref="Primitives.TextureID"/>).
    /// </summary>
    public abstract class TextureArray : IDisposable
    {
        /// <summary>
        /// Releases the resources used by this instance
        /// </summary>
        public abstract void Dispose();
    }
}
