/*
 * Extends INonUniformGrid1d with read-only double Origin and Step values.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IUniformGrid1d : INonUniformGrid1d, IGrid1d
    {
        double Origin { get; }
        double Step { get; }
    }
}
