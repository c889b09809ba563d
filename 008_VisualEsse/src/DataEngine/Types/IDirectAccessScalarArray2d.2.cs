namespace VisualEsse.DataEngine.Types
{
    public interface IDirectAccessScalarArray2d : IScalarArray2d
    {
        double[,] Data { get; }
    }
}
