/*
 * Describes a one-dimensional grid by a single read-only integer Length.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IGrid1d
    {
        int Length { get; }
    }
}
