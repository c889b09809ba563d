/*
 * Names the two image kinds: visible light and thermal.
 */
using VisualEsse.DataEngine;

namespace VisualEsse.DataEngine
{
    public enum ImageType 
    {
        Visible,
        Thermal
    }
}
