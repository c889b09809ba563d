namespace VisualEsse.DataEngine.Types
{
    public interface IDirectAccessScalarArray3d : IScalarArray3d
    {
        double[,,] Data { get; }
    }
}
