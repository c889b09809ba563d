/*
 * Describes a two-dimensional grid by read-only integer Width and Height values.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IGrid2d
    {
        int Width { get; }
        int Height { get; }
    }
}
