namespace VisualEsse.DataEngine.Types
{

    /// <summary>
    /// Abstract entity which defines basic properties of all tree dimensional arrays
    /// (both scalar and vector as well). Inheritence in array types allows to handle
    /// them with one reference on the abstract level.
    /// </summary>
    
    public interface IArray3d
    {   int Width { get; }
        int Height { get; }
        int Depth { get; }
    }

}
