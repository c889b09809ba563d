namespace VisualEsse.DataEngine.Types
{
    public interface IVector2dArray2d : IArray2d
    {
        Vector2d this[int i, int j] { get; set; }
    }
}
