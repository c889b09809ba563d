using System;
using VisualEsse.DataEngine;

namespace VisualEsse.Visualization
{
    /// <summary>
    /// Raised by an algorithm whose settings were changed by itself or by its owner
    /// </summary>
    public delegate void AlgorithmSettingsUpdated(IAlgorithm algorithm);

    /// <summary>
    /// A visualization algorithm: turns source data into geometry
    /// </summary>
    public interface IAlgorithm
    {
        event AlgorithmSettingsUpdated OnSettingsUpdate;

        /// <summary>
        /// Builds the geometry of the data into the result
        /// </summary>
        /// <param name="data">Source data, e.g. a field returned by a data source</param>
        /// <param name="result">Output geometry</param>
        void Work(object data, CompositeGeometricObject result);
    }

    /// <summary>
    /// A visualization algorithm that colours its geometry through a palette
    /// </summary>
    public interface IPaletteAlgorithm : IAlgorithm
    {
        PaletteDescription PaletteDescription { get; set; }
    }
}
