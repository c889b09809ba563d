namespace VisualEsse.DataEngine.Types
{

    /// <summary>
    /// Abstract mutator which defines appropriate methods to access two-dimensional
    /// scalar arrays.
    /// </summary>
    
    public interface IScalarArray2d :
        IArray2d
    {
        double this[int i, int j] { get; set; }
    }
}
