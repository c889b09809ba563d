/*
 * Each property decodes a new Bitmap from the embedded PNG every time it is read. Callers
 * therefore get a separate image on each read.
 */
using System.Drawing;
using System.IO;

namespace GPSPath.Properties
{
    /// <summary>
    /// The GPS path panel's button images, embedded in the assembly as GPSPath.Properties.&lt;name&gt;.png.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap DropHere
        {
            get { return Load("DropHere"); }
        }

        internal static Bitmap Paste
        {
            get { return Load("Paste"); }
        }

        internal static Bitmap Drag
        {
            get { return Load("Drag"); }
        }

        internal static Bitmap Copy
        {
            get { return Load("Copy"); }
        }

        private static Bitmap Load(string name)
        {
            // The decoded image is copied into a new Bitmap because GDI+ images from
            // Image.FromStream need their stream open, and this one is disposed on return.
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("GPSPath.Properties." + name + ".png"))
                return new Bitmap(Image.FromStream(stream));
        }
    }
}
