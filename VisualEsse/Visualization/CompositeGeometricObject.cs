using System;
using System.Collections.Generic;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// This class represents a base class for composite geometric objects.
    /// Composite geometric object is an object that can contain other geometric objects.
    /// </summary>
    public abstract class CompositeGeometricObject: GeometricObject
    {
        /// <summary>
        /// List for objects
        /// </summary>
        protected List<GeometricObject> objects;

        /// <summary>
        /// A list for text labels
        /// </summary>
        protected List<TextLabel> labels;

        /// <summary>
        /// Creates a primitive graphics object
        /// </summary>
        /// <typeparam name="Vertex">Vertex type to be used</typeparam>
        /// <returns>A primitive graphics object</returns>
        public abstract PrimitiveGeometricObject<Vertex> CreatePrimitiveGeometricObject<Vertex>();

        public CompositeGeometricObject()
        {
            objects = new List<GeometricObject>();
            labels = new List<TextLabel>();
        }

        /// <summary>
        /// This method iterates through all primitive objects below this object in hierarchy.
        /// Standard IEnumerable is used here so that foreach-commands can be used to iterate through all primitives below
        /// this object.
        /// Also, this method is needed for ProcessVertices method on this class.
        /// </summary>
        /// <returns>An enumeration of primitive graphics objects</returns>
        public IEnumerable<PrimitiveGeometricObject<Vertex>> GetPrimitives<Vertex>()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i]is PrimitiveGeometricObject<Vertex>)
                {
                    yield return (PrimitiveGeometricObject<Vertex>)objects[i];
                }
            }
        }

        /// <summary>
        /// Adds a new graphics object to this graphics object as a child
        /// </summary>
        /// <param name="geometricObject"></param>
        public virtual void AddGeometricObject(GeometricObject geometricObject)
        {
            objects.Add(geometricObject);
        }

        /// <summary>
        /// Adds a text label to this object
        /// </summary>
        /// <param name="label">Label to be added</param>
        public virtual void AddTextLabel(TextLabel label)
        {
            labels.Add(label);
        }

        /// <summary>
        /// Return the text labels of this object and acts
        /// as a mutator method to this object
        /// </summary>
        public List<TextLabel> TextLabels
        {
            get
            {
                return labels;
            }
        }

        /// <summary>
        /// Accessor method to the objects of this geometric object
        /// </summary>
        /// <param name="i">Index of the object</param>
        /// <returns></returns>
        public GeometricObject this[int i]
        {
            get
            {
                return objects[i];
            }
        }
        
        /// <summary>
        /// Gives the amount of objects in this geometric object
        /// </summary>
        public int Count
        {
            get
            {
                return objects.Count;
            }
        }

        /// <summary>
        /// Processes all the objects below in object hierarchy with given method.
        /// Method itself iterates through all the objects and calls the corresponding method
        /// form object to be processed.
        /// </summary>
        public void ProcessVertices<Vertex>(VertexArray<Vertex>.ProcessVerticesProcedure processor)
        {
            foreach (GeometricObject gObj in objects)
            {
                if (gObj is PrimitiveGeometricObject<Vertex>)
                {
                    ((PrimitiveGeometricObject<Vertex>)gObj).ProcessVertices(processor);
                }
                else if (gObj is CompositeGeometricObject)
                {
                    ((CompositeGeometricObject)gObj).ProcessVertices<Vertex>(processor);
                }
            }
        }

        /// <summary>
        /// Releases the resources used by this instance
        /// </summary>
        public override void Dispose()
        {
            foreach (GeometricObject gObj in objects)
            {
                gObj.Dispose();
            }
        }
    }
}
