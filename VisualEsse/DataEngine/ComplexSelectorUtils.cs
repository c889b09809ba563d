/*
 * Finds a default selector entry by taking the first value at each level, passing the choices made
 * so far into each next level's lookup.
 */
namespace VisualEsse.DataEngine {
    public static class ComplexSelectorUtils {
        public static object GetFirstEntry(IComplexSelector source) {
            return GetEntryForLevel(source, 0, new object[source.Levels]);
        }

        private static object GetEntryForLevel(IComplexSelector source,  int level, object[] values) {
            object ret = null;

            // Only the first value is kept; an empty level leaves null, which is still stored and
            // passed on.
            foreach(var value in source.ValuesAtLevel(level, values)) {
                ret = value;
                break;
            }

            if(level == source.Levels)
                return ret;
            else {
                values[level] = ret;
                return GetEntryForLevel(source, level + 1, values);
            }
        }
    }
}
