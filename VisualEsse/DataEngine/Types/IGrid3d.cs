/*
 * Describes a three-dimensional grid by read-only integer Width, Height and Depth values.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IGrid3d
    {
        int Width { get; }
        int Height { get; }
        int Depth { get; }
    }
}
