/*
 * Extends IGrid1d with a read-only Knots array, which is also typed as Vector2d values.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IWarped3dGrid1d : IGrid1d
    {
        Vector2d[] Knots { get; }
    }
}
