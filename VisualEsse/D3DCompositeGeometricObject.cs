using System;
using Microsoft.DirectX.Direct3D;

using VisualEsse.Visualization;

namespace VisualEsse
{
    /// <summary>
    /// This class represents a composite geometric object in Direct3D system.
    /// Composite object is an object that can contain other objects in its
    /// data structure.
    /// </summary>
    public class D3DCompositeGeometricObject: CompositeGeometricObject, ID3DGeometricObject
    {
        /// <summary>
        /// Direct3D device to be used
        /// </summary>
        private Device device;

        /// <summary>
        /// Initializes a new instance of the <see cref="D3DCompositeGeometricObject"/> class
        /// </summary>
        /// <param name="device">Direct3D device to be used</param>
        public D3DCompositeGeometricObject(Device device)
        {
            this.device=device;
        }

        /// <summary>
        /// Creates a primitive geometric object
        /// </summary>
        /// <typeparam name="Vertex">Type of vertex to be used</typeparam>
        /// <returns>A primitive graphics object for Direct3D</returns>
        public override PrimitiveGeometricObject<Vertex> CreatePrimitiveGeometricObject<Vertex>()
        {
            return new D3DPrimitiveGeometricObject<Vertex>(device);
        }

        /// <summary>
        /// Draws the object and all objects below in hierarchy
        /// </summary>
        public void Draw()
        {
            for (int i=0;i<objects.Count;i++)
            {
                if (objects[i]is ID3DGeometricObject) ((objects[i] as ID3DGeometricObject)).Draw();
            }
        }

        /// <summary>
        /// Returns the Direct3D device of this object
        /// </summary>
        public Device Device 
        {
            get
            {
                return device;
            }
        }
    }
}
