/*
 * Abstract base for a drawable piece that holds a primitive type, a growing index list, a running
 * primitive count, a texture ID and an alpha blending flag. Callers add indices in groups, each
 * with the number of primitives it forms, and later read the indices as an array. Texturing counts
 * as on whenever the texture ID is zero or more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace VisualEsse.Visualization {
    public abstract class Primitives : IDisposable {
        protected PrimitiveType type;
        protected List<int> indices;
        protected int numberOfPrimitives;
        protected int textureID;
        protected bool alphaBlending = false;

        /// <summary>
        /// Passing -1 leaves the piece untextured, so Textured reports false.
        /// </summary>
        public Primitives(PrimitiveType type) : this(type, -1) { }

        public Primitives(PrimitiveType type, int textureID) {
            this.type = type;
            this.textureID = textureID;
            this.numberOfPrimitives = 0;
            indices = new List<int>(64);
        }

        public int NumberOfPrimitives {
            get { return numberOfPrimitives; }
        }

        public int[] Indices {
            // ToArray builds a new array on every call, so changing the result leaves the stored
            // list unchanged.
            get { return indices.ToArray(); }
        }

        public PrimitiveType Type {
            get { return type; }
        }
        /// <summary>
        /// Adds indices and defines the amount of primitives formed by these indices
        /// </summary>
        /// <param name="numOfPrimitives">Amount of primitives i.e. one triangle, two triangles etc.</param>
        /// <param name="indices">Indices specifying the primitive layout</param>
        public virtual void AddPrimitiveIndices(int numOfPrimitives, params int[] indices) {
            // The count is taken as given and not checked against the indices. For example, two
            // triangles in a TriangleList need six indices.
            numberOfPrimitives += numOfPrimitives;
            this.indices.AddRange(indices);
        }

        /// <summary>
        /// Get/Set textureID, -1 means that no texture is used.
        /// </summary>
        public int TextureID {
            get { return textureID; }
            set { textureID = value; }
        }

        /// <summary>
        /// Gets/Sets whether alpha blending is enabled.
        /// </summary>
        public bool AlphaBlendingEnabled {
            get { return alphaBlending; }
            set { alphaBlending = value;}
        }

        public bool Textured {
            get { return textureID >= 0; }
        }

        /// <summary>
        /// Does nothing here. It is virtual so that subclasses can override it.
        /// </summary>
        public virtual void Dispose() { }
    }
}
