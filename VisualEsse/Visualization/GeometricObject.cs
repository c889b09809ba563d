using System;
using System.Collections.Generic;
using System.Collections;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// A base class to geometric objects. This class can be compared to graphical group
    /// objects from, for example, Scene Graph.
    /// Note! TransformGroup-classes etc. classes from SceneGraph can't be mapped here because
    /// SceneGraph objects is not IEnumerable type
    /// </summary>
	public abstract class GeometricObject:IDisposable
	{
		/// <summary>
		/// Releases the resources used by this instance
		/// </summary>
		public abstract void Dispose();
	}

    /// <summary>
    /// This class is an abstract class for primitive geometric objects that
    /// groups the vertices and primitives together.
    /// </summary>
	public abstract class PrimitiveGeometricObject<Vertex>:GeometricObject
	{
		/// <summary>
		/// Vertex array
		/// </summary>
		protected VertexArray<Vertex> vertices;

		/// <summary>
		/// Primitive array
		/// </summary>
		protected PrimitiveArray primitives;

		/// <summary>
		/// The texture array of this graphical object
		/// </summary>
		protected TextureArray textures;

        /// <summary>
        /// Processes the vertices of this object by given method.
        /// </summary>
        /// <param name="processor">Method object that is used to process the vertices</param>
		public void ProcessVertices(VertexArray<Vertex>.ProcessVerticesProcedure processor)
		{
			vertices.ProcessVertices(processor);
		}

        /// <summary>
        /// Returns the vertex array of the object
        /// </summary>
        public VertexArray<Vertex> VertexArray
        {
            get
            {
                return vertices;
            }
        }

        /// <summary>
        /// Returns the primitive array of the object
        /// </summary>
        public PrimitiveArray Primitives
        {
            get
            {
                return primitives;
            }
        }

        /// <summary>
        /// Returns the texture array of the object
        /// </summary>
        public TextureArray TextureArray
        {
            get
            {
                return textures;
            }
        }
		
        public override void Dispose()
        {
            textures.Dispose();
            primitives.Dispose();
            vertices.Dispose();
        }
	}
}
