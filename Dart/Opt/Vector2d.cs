namespace Dart.Opt
{
    /// <summary>
    /// Two-dimensional vector, the language's double2 type
    /// </summary>
    public struct Vector2d
    {
        public double x;
        public double y;
    }
}
