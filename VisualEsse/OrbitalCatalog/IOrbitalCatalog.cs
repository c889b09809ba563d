/*
 * Declares an internal catalog that lists every image description or selects those matching a
 * GeoPoint and a time interval.
 */
using System.Collections.Generic;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.OrbitalCatalog
{
    interface IOrbitalCatalog
    {
        IList<IGeoMappedImageDescription> GetCompleteList();
        IList<IGeoMappedImageDescription> Select(GeoPoint location, TimeInterval interval);
    }
}
