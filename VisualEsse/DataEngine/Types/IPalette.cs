/*
 * Maps a double argument t to a System.Drawing Color value.
 */
using System.Drawing;

namespace VisualEsse.DataEngine.Types
{
    public interface IPalette
    {
        Color GetColor(double t);
    }
}
