namespace VisualEsse.DataEngine.Types
{

    /// <summary>
    /// Abstract mutator which defines appropriate methods to access two-dimensional
    /// spalar arrays. This interface provides direct reference to the underlinging
    /// data to perform optimizations like swapping of the whole array etc.
    /// </summary>
    
    public interface IDirectAccessScalarArray2d :
        IScalarArray2d
    {   double[,] Data { get; }
    }
}
