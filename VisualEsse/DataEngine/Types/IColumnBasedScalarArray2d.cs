/*
 * Extends IScalarArray2d so that a single column can be fetched as a double array.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IColumnBasedScalarArray2d : IScalarArray2d
    {
        double[] GetColumn(int column);
    }
}
