namespace VisualEsse.DataEngine.Types
{

    /// <summary>
    /// Abstract mutator which defines appropriate methods to access three-dimensional
    /// scalar arrays.
    /// </summary>
    
    public interface IScalarArray3d :
        IArray3d
    {   
        double this[int i, int j, int k] { get; set; }
    }
}
