namespace VisualEsse.DataEngine.Types
{

    /// <summary>
    /// Abstract mutator which defines appropriate methods to access two-dimensional
    /// vector arrays. This interface provides direct refernece to the underlinging
    /// data to perform optimizations like swapping of the whole array etc.
    /// </summary>
    
    public interface IDirectAccessVector2dArray2d :
        IVector2dArray2d
    {   Vector2d[,] Data { get; }
    }
}
