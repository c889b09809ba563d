namespace VisualEsse.DataEngine.Types
{
    public interface IArray2d
    {
        int Width { get; }
        int Height { get; }
    }
}
