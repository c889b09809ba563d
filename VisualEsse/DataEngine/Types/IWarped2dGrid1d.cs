/*
 * Extends IGrid1d with a read-only Knots array holding Vector2d values.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IWarped2dGrid1d : IGrid1d
    {
        Vector2d[] Knots { get; }
    }
}
