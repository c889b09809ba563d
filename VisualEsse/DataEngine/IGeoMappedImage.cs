/*
 * Declares a disposable image of generic pixels whose region between two corners is returned, at a
 * chosen size, as pixels or GeoPoints.
 */
using System;
using VisualEsse.DataEngine.Types;

namespace VisualEsse.DataEngine
{
    public interface IGeoMappedImage<Pixel> : IDisposable
    {
        int Width { get; }
        int Height { get; }
        Pixel[,] GetImagery(double2 min, double2 max, int width, int height);
        GeoPoint[,] GetMapping(double2 min, double2 max, int width, int height);
    }
}
