namespace VisualEsse.DataEngine.Types
{

    /// <summary>
    /// Abstract mutator which defines appropriate methods to access two-dimensional
    /// vector arrays.
    /// </summary>
    
    public interface IVector2dArray2d :
        IArray2d
    {   Vector2d this[int i, int j] { get; set; }
    }
}
