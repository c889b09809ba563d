using System;

using Microsoft.DirectX.Direct3D;

using VisualEsse.Visualization;

namespace VisualEsse
{
    /// <summary>
    /// Represents primitive object in Direct3D graphical environment.
    /// </summary>
    public class D3DPrimitives : Primitives
    {
        /// <summary>
        /// Direct3D index buffer of this object
        /// </summary>
        private IndexBuffer indexBuffer;

        private int[] indexArray;
        
        /// <summary>
        /// Direct3D device to be used
        /// </summary>
        private Device device;

        /// <summary>
        /// Initializes a new instance of the <see cref="D3DPrimitives"/> class
        /// for Direct3D
        /// </summary>
        /// <param name="device">Device to be used</param>
        /// <param name="type">Primitive type</param>
        internal D3DPrimitives(Device device, VisualEsse.Visualization.PrimitiveType type) : base(type)
        {
            this.device = device;
            indexBuffer = null;
            indexArray = null;
        }

        /// <summary>
        /// Returns the index buffer of this object
        /// </summary>
        public IndexBuffer IndexBuffer
        {
            get
            {
                if (indexArray == null)
                {
                    if (indices.Count == 0) throw new Exception("Direct3D primitive is empty");
                    indexArray = new int[indices.Count];
                    indices.CopyTo(indexArray);
                }

                if (indexBuffer == null)
                {
                    indexBuffer = new IndexBuffer(device, 4 * indexArray.Length,
                        Usage.WriteOnly, Pool.Managed, false);
                    indexBuffer.Created += new EventHandler(OnIndexBufferCreated);
                    SetIndexBuffer();
                }
                
                return indexBuffer;
            }
        }

        /// <summary>
        /// Sets the index data of the object to the indexbuffer.
        /// </summary>
        private void SetIndexBuffer()
        {
            if (indexArray == null)
            {
                if (indices.Count == 0) throw new Exception("Direct3D primitive is empty");
                indexArray = new int[indices.Count];
                indices.CopyTo(indexArray);
            }
            indexBuffer.SetData(indexArray, 0, LockFlags.None); 
        }
        private void OnIndexBufferCreated(object sender, EventArgs e)
        {
            SetIndexBuffer();
        }

        /// <summary>
        /// Add primitives to this object. Some converting is needed to do when types are not similar
        /// (in Direct3D, quads can't be directly added to the object, so triangles are formed).
        /// </summary>
        /// <param name="numOfPrimitives">Number of primitives to be added</param>
        /// <param name="indices">The indices of the primitives</param>
        public override void AddPrimitiveIndices(int numOfPrimitives, params int[] indices)
        {
            if (indexBuffer!=null)
            {
                indexBuffer.Dispose();
                indexBuffer=null;
            }

            indexArray=null;
            base.AddPrimitiveIndices(numOfPrimitives, indices);
        }

        /// <summary>
        /// Returns the primitive type of this object
        /// </summary>
        public Microsoft.DirectX.Direct3D.PrimitiveType D3DPrimitiveType
        {
            get
            {
                switch (type)
                {
                    case VisualEsse.Visualization.PrimitiveType.PointList: return Microsoft.DirectX.Direct3D.PrimitiveType.PointList;
                    case VisualEsse.Visualization.PrimitiveType.LineList: return Microsoft.DirectX.Direct3D.PrimitiveType.LineList;
                    case VisualEsse.Visualization.PrimitiveType.TriangleList: return Microsoft.DirectX.Direct3D.PrimitiveType.TriangleList;
                    case VisualEsse.Visualization.PrimitiveType.TriangleStrip: return Microsoft.DirectX.Direct3D.PrimitiveType.TriangleStrip;
                    case VisualEsse.Visualization.PrimitiveType.TriangleFan: return Microsoft.DirectX.Direct3D.PrimitiveType.TriangleFan;
                    case VisualEsse.Visualization.PrimitiveType.LineStrip: return Microsoft.DirectX.Direct3D.PrimitiveType.LineStrip;

                    // Unknown to Direc3D environment
                    default:throw new Exception("Used primitive type is not compliant to Direct3D");
                }
            }
        }

        /// <summary>
        /// Releases the resources used by this instance
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (indexBuffer!=null) indexBuffer.Dispose();
            indexBuffer=null;
        }
    }
}
