/*
 * Extends IScalarArray3d with GetSectionZ, which returns an IScalarArray2d for index k.
 */
namespace VisualEsse.DataEngine.Types
{
    public interface IZSectionBasedScalarArray3d : IScalarArray3d
    {
        IScalarArray2d GetSectionZ(int k);
    }
}
