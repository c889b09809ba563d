using System;
using System.Collections.Generic;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// This class is a base class for cross platform vertex arrays. Vertices are
    /// added one by one and are addressed by the index returned on adding.
    /// </summary>
    public class VertexArray<V> : IDisposable
    {
        /// <summary>
        /// Procedure that processes the vertices in place
        /// </summary>
        /// <param name="vertices">The live list of vertices; changes are written into it</param>
        public delegate void ProcessVerticesProcedure(IList<V> vertices);

        /// <summary>
        /// A list for vertices
        /// </summary>
        protected List<V> vertices = new List<V>();

        /// <summary>
        /// Processes the vertices of the array by given procedure
        /// </summary>
        /// <param name="processor">Method that is used to process the vertices</param>
        public virtual void ProcessVertices(ProcessVerticesProcedure processor)
        {
            processor(vertices);
        }

        /// <summary>
        /// Adds a vertex to this array
        /// </summary>
        /// <param name="vertex">The vertex to be added</param>
        /// <returns>Index of the added vertex</returns>
        public virtual int AddVertex(V vertex)
        {
            vertices.Add(vertex);
            return vertices.Count - 1;
        }

        /// <summary>
        /// Accesses the vertices in array by index
        /// </summary>
        public V this[int index]
        {
            get
            {
                return vertices[index];
            }
        }

        /// <summary>
        /// Returns the number of vertices in array
        /// </summary>
        public int VerticesNumber
        {
            get
            {
                return vertices.Count;
            }
        }

        /// <summary>
        /// Releases the resources used by this instance
        /// </summary>
        public virtual void Dispose()
        {
            vertices.Clear();
        }
    }
}
