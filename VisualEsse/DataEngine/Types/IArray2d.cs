namespace VisualEsse.DataEngine.Types
{

    /// <summary>
    /// Abstract entity which defines basic properties of all two dimensional arrays
    /// (both scalar and vector as well). Inheritence in array types allows to handle
    /// them with one reference on the abstract level.
    /// </summary>
    
    public interface IArray2d
    {   int Width { get; }
        int Height { get; }
    }

}
