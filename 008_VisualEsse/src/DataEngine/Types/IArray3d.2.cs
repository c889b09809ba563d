namespace VisualEsse.DataEngine.Types
{
    public interface IArray3d
    {
        int Width { get; }
        int Height { get; }
        int Depth { get; }
    }
}
