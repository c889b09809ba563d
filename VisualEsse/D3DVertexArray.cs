using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using VisualEsse.Visualization;
using VisualEsse.Visualization.VertexTypes;

namespace VisualEsse
{
    /// <summary>
    /// Represents a vertex array in Direct3D graphical environment
    /// </summary>
    public class D3DVertexArray<Vertex>: VertexArray<Vertex>
    {
        /// <summary>
        /// VertexBuffer of this instance
        /// </summary>
        private VertexBuffer vbuffer;

        /// <summary>
        /// Used to store the vertices in Direct3D vertexformat
        /// </summary>
        private Array verticesArray;		

        /// <summary>
        /// Vertex type of converted array
        /// </summary>
        private Type vertexType;

        /// <summary>
        /// Direct3D device
        /// </summary>
        private Device device;

        /// <summary>
        /// Vertex format of the array
        /// </summary>
        private VertexFormats vertexFormat = VertexFormats.None;

        /// <summary>
        /// Initializes a new instance of the <see cref="D3DVertexArray<Vertex>"/> class
        /// </summary>
        internal D3DVertexArray(Device device)
        {
            vbuffer = null;
            verticesArray = null;
            this.device = device;
        }

        /// <summary>
        /// Returns the vertex buffer of the vertex array
        /// </summary>
        public VertexBuffer VertexBuffer
        {
            get
            {
                bool vertexBufferCreated = false;

                if (verticesArray == null)
                {
                    verticesArray = GetD3DVertices();
                    vertexBufferCreated = true;
                }

                if (vbuffer == null)
                {
                    vbuffer = new VertexBuffer(vertexType, verticesArray.Length, device,
                             Usage.WriteOnly, vertexFormat, Pool.Managed);
                    vbuffer.Created += new EventHandler(OnVBufferCreated);
                    vertexBufferCreated = true;
                }

                if (vertexBufferCreated)
                    SetBufferData();
                
                return vbuffer;
            }
        }

        /// <summary>
        /// Sets the stored vertices of the object to the vertexbuffer.
        /// </summary>
        private void SetBufferData()
        {
            if (verticesArray == null)
                verticesArray = GetD3DVertices();
            vbuffer.SetData(verticesArray, 0, LockFlags.None);
        }

        private void OnVBufferCreated(object sender, EventArgs e)
        {
            SetBufferData();
        }
        
        /// <summary>
        /// Returns the vertex format of the vertex array
        /// </summary>
        public VertexFormats VertexFormat
        {
            get
            {
                return vertexFormat;
            }
        }

        /// <summary>
        /// Processes the vertices of the vertex array by given procedure
        /// </summary>
        /// <param name="processor">Method that is used to process the vertices</param>
        public override void ProcessVertices(ProcessVerticesProcedure processor)
        {
            verticesArray = null;
            base.ProcessVertices(processor);
        }

        /// <summary>
        /// Converts the vertices to a Direct3D usable array. Also determines the vertex type
        /// after the convertation.
        /// </summary>
        /// <returns>A Direct3D vertices array</returns>
        private Array GetD3DVertices()
        {
            if (typeof(PositionTexture) == typeof(Vertex))
            {
                PositionTexture vertex;
                CustomVertex.PositionTextured[] v = new CustomVertex.PositionTextured[vertices.Count];
                for (int i = 0; i < vertices.Count; i++)
                {
                    vertex = (PositionTexture)(object)vertices[i];
                    v[i] = new CustomVertex.PositionTextured(vertex.X, vertex.Y, vertex.Z, vertex.Tu, vertex.Tv);
                }
                vertexType = typeof(CustomVertex.PositionTextured);
                vertexFormat = VertexFormats.Position | VertexFormats.Texture1;
                return v;
            }
            else if (typeof(PositionColor) == typeof(Vertex))
            {
                PositionColor vertex;
                CustomVertex.PositionColored[] v = new CustomVertex.PositionColored[vertices.Count];
                for (int i = 0; i < vertices.Count; i++)
                {
                    vertex = (PositionColor)(object)vertices[i];
                    v[i] = new CustomVertex.PositionColored(vertex.X, vertex.Y, vertex.Z, vertex.color);
                }
                vertexType = typeof(CustomVertex.PositionColored);
                vertexFormat = VertexFormats.Position | VertexFormats.Diffuse;
                return v;
            }
            else if (typeof(PositionNormalColor) == typeof(Vertex))
            {
                PositionNormalColor vertex;
                CustomVertex.PositionNormalColored[] v = new CustomVertex.PositionNormalColored[vertices.Count];
                for (int i = 0; i < vertices.Count; i++)
                {
                    vertex = (PositionNormalColor)(object)vertices[i];
                    v[i] = new CustomVertex.PositionNormalColored(vertex.X, vertex.Y, vertex.Z, vertex.Nx, vertex.Ny, vertex.Nz, vertex.color);
                }
                vertexType = typeof(CustomVertex.PositionNormalColored);
                vertexFormat = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;
                return v;
            }
            else if (typeof(TransformedPositionColor) == typeof(Vertex))
            {
                TransformedPositionColor vertex;
                CustomVertex.TransformedColored[] v = new CustomVertex.TransformedColored[vertices.Count];
                for (int i = 0; i < vertices.Count; i++)
                {
                    vertex = (TransformedPositionColor)(object)vertices[i];
                    v[i] = new CustomVertex.TransformedColored(vertex.X, vertex.Y, vertex.Z, vertex.Rhw, vertex.color);
                }
                vertexType = typeof(CustomVertex.TransformedColored);
                vertexFormat = VertexFormats.Transformed | VertexFormats.Diffuse;
                return v;
            }
            else if (typeof(TransformedPositionTexture) == typeof(Vertex))
            {
                TransformedPositionTexture vertex;
                CustomVertex.TransformedTextured[] v = new CustomVertex.TransformedTextured[vertices.Count];
                for (int i = 0; i < vertices.Count; i++)
                {
                    vertex = (TransformedPositionTexture)(object)vertices[i];
                    v[i] = new CustomVertex.TransformedTextured(vertex.X, vertex.Y, vertex.Z, vertex.Rhw, vertex.Tu, vertex.Tv);
                }
                vertexType = typeof(CustomVertex.TransformedTextured);
                vertexFormat = VertexFormats.Transformed | VertexFormats.Texture1;
                return v;
            }
            else throw new GraphicsException("D3DVertexArray: unknown vertex type");
        }

        /// <summary>
        /// Add a vertex to this array
        /// </summary>
        /// <param name="vertex">The vertex to be added</param>
        public override int AddVertex(Vertex vertex)
        {
            if (vbuffer!=null)
            {
                vbuffer.Dispose();
                vbuffer=null;
            }

            verticesArray = null;
            return base.AddVertex(vertex);
        }

        /// <summary>
        /// Releases the resources used by this instance
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (vbuffer!=null)
            {
                vbuffer.Dispose();
                vbuffer=null;
            }
        }
    }
}
