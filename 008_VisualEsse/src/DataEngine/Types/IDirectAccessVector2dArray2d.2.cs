namespace VisualEsse.DataEngine.Types
{
    public interface IDirectAccessVector2dArray2d : IVector2dArray2d
    {
        Vector2d[,] Data { get; }
    }
}
