using System;

using Microsoft.DirectX.Direct3D;

using VisualEsse.Visualization;

namespace VisualEsse
{
    /// <summary>
    /// Represents a primitive array in Direct3D graphical environment
    /// </summary>
    public class D3DPrimitiveArray: PrimitiveArray
    {
        /// <summary>
        /// Direct3D device to be used
        /// </summary>
        private Device device;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="D3DPrimitiveArray"/> class
        /// </summary>
        /// <param name="device">Direct3D device to be used</param>
        internal D3DPrimitiveArray(Device device)
        {
            this.device=device;
        }

        /// <summary>
        /// Creates a new primitive as a part of this array
        /// </summary>
        /// <param name="type">Type of the primitive list</param>
        /// <returns>Primitives</returns>
        public override Primitives CreatePrimitives(VisualEsse.Visualization.PrimitiveType type)
        {
            return new D3DPrimitives(device,type);
        }
    }
}
