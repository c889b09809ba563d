/*
 * Extends IScalarArray2d so that a single row can be fetched as a double array.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IRowBasedScalarArray2d : IScalarArray2d
    {
        double[] GetRow(int row);
    }
}
