/*
 * Declares a catalog entry that exposes its time interval and a text description.
 */
using VisualEsse.DataEngine.Types;

namespace VisualEsse.OrbitalCatalog
{
    public interface IGeoMappedImageDescription
    {
        TimeInterval TimeInterval { get; }
        string Description { get; }
    }
}
