namespace VisualEsse.DataEngine.Types
{
    public interface IScalarArray2d : IArray2d
    {
        double this[int i, int j] { get; set; }
    }
}
