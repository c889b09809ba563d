/*
 * Extends IScalarArray3d with GetSectionX, which returns an IScalarArray2d for index i.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IXSectionBasedScalarArray3d : IScalarArray3d
    {
        IScalarArray2d GetSectionX(int i);
    }
}
