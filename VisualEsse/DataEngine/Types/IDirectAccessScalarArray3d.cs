namespace VisualEsse.DataEngine.Types
{

    /// <summary>
    /// Abstract mutator which defines appropriate methods to access three-dimensional
    /// scalar arrays. This interface provides direct refernece to the underlinging
    /// data to perform optimizations like swapping of the whole array etc.
    /// </summary>
    
    public interface IDirectAccessScalarArray3d :
        IScalarArray3d
    {   double[,,] Data { get; }
    }
}
