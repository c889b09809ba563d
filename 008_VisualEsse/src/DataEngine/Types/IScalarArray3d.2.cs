namespace VisualEsse.DataEngine.Types
{
    public interface IScalarArray3d : IArray3d
    {
        double this[int i, int j, int k] { get; set; }
    }
}
