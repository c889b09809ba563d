using System;
using System.Collections.Generic;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// This class is an base class for cross plattform primitive array classes.
    /// </summary>
    public abstract class PrimitiveArray: IDisposable
    {
        /// <summary>
        /// A list for primitives
        /// </summary>
        private List<Primitives> primitives;

        /// <summary>
        /// Creates a new primitive as a part of this array
        /// </summary>
        /// <param name="type">Type of the primitive list</param>
        /// <returns>Primitives</returns>
        public abstract Primitives CreatePrimitives(PrimitiveType type);

        public PrimitiveArray()
        {
            primitives = new List<Primitives>();
        }

        /// <summary>
        /// Adds primitives to array
        /// </summary>
        /// <param name="primitives">Primitives to add</param>
        public virtual void AddPrimitives(Primitives primitives)
        {
            this.primitives.Add(primitives);
        }

        /// <summary>
        /// Removes primitives from array
        /// </summary>
        /// <param name="primitives">Primitives to be removed</param>
        public virtual void RemovePrimitives(Primitives primitives)
        {
            this.primitives.Remove(primitives);
        }

        /// <summary>
        /// Returns the number of primitives in array
        /// </summary>
        public int Count
        {
            get
            {
                return primitives.Count;
            }
        }

        /// <summary>
        /// Accesses the primitives in array by index
        /// </summary>
        /// <param name="index">Index of the required part</param>
        /// <returns>Primitives indicated by index</returns>
        public Primitives this[int index]
        {
            get
            {
                return primitives[index];
            }
        }

        /// <summary>
        /// Releases the resources used by this instance
        /// </summary>
        public virtual void Dispose()
        {
            foreach (Primitives primitive in primitives)
            {
                primitive.Dispose();
            }
        }
    }
}
