/*
 * Extends IScalarArray3d with GetSectionY, which returns an IScalarArray2d for index j.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IYSectionBasedScalarArray3d : IScalarArray3d
    {
        IScalarArray2d GetSectionY(int j);
    }
}
