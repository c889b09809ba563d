/*
 * Defines the lookup of parameter descriptions by key or coordinate name, with the temporal grid
 * and 2D spatial grid that subclasses supply.
 */
using VisualEsse.DataEngine.Types;

namespace VisualEsse.DataEngine {
    public abstract class MetadataProvider {
        public EsseParameterDescription GetDescription(EsseParameter parameter) {
            // Passes the parameter's name as the local key, along with its level.
            return GetDescription(parameter.Name, parameter.Level);
        }

        public abstract EsseParameterDescription GetDescription(string localKey, int level);
        public abstract EsseParameterDescription GetDescription(string name, string verticalCoordName, int level);
        public abstract bool Exists(EsseParameter parameter);

        public abstract TemporalGrid TemporalGrid { get; }
        public abstract GeoUniformGrid2d SpatialGrid { get; }
    }
}
