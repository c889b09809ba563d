/*
 * Extends IGrid1d with a read-only Knots array of double values.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface INonUniformGrid1d : IGrid1d
    {
        double[] Knots { get; }
    }
}
