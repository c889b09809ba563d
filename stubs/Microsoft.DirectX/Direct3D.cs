/*
 * Plain stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D): the device, sprite, font,
 * textures and buffers take the plug-ins' calls and draw nothing. Texture loading reads the image
 * file's size, so widget layout is real, and fails on a missing file as a loader would.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>
    /// Imitates the Managed DirectX 9 Direct3D classes: it keeps the states the plug-ins set and
    /// draws nothing, textures hold only a size and, once locked, a block of unmanaged memory, and
    /// fonts measure text with GDI+ rather than Direct3D.
    /// </summary>
    public enum PrimitiveType { PointList = 1, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }

    [Flags]
    public enum VertexFormats { None = 0, Position = 0x2, Transformed = 0x4, Normal = 0x10, Diffuse = 0x40, Texture1 = 0x100 }

    public enum TextureOperation { Disable = 1, SelectArg1, SelectArg2, Modulate, DisableDiffuse }
    public enum TextureArgument { TextureColor = 2 }
    public enum Blend { SourceAlpha = 5, InvSourceAlpha = 6 }
    public enum ColorSource { Color1 = 1 }
    public enum TextureFilter { Linear = 2 }
    public enum TextureAddress { Clamp = 3 }
    public enum Usage { None = 0, WriteOnly = 8 }
    public enum Pool { Managed = 1 }
    public enum Format { Unknown = 0, A8R8G8B8 = 21 }
    public enum Filter { Box = 5 }
    public enum LockFlags { None = 0 }
    public enum SpriteFlags { AlphaBlend = 16 }

    [Flags]
    public enum DrawTextFormat { None = 0, Left = 0, Center = 1, Right = 2, VerticalCenter = 4, SingleLine = 0x20, NoClip = 0x100 }

    public class GraphicsException : DirectXException
    {
        public GraphicsException(string message) : base(message)
        {
        }
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity;
    }

    public class RenderStateManager
    {
        public bool ZBufferEnable = true, AlphaBlendEnable, FogEnable, Lighting;
        public Blend SourceBlend, DestinationBlend;
        public ColorSource DiffuseMaterialSource;
    }

    public class TextureStage
    {
        public TextureOperation ColorOperation, AlphaOperation;
        public TextureArgument ColorArgument1, AlphaArgument1;
    }

    public class Sampler
    {
        public TextureFilter MinFilter, MagFilter;
        public TextureAddress AddressU, AddressV;
    }

    public class StageList<T> where T : new()
    {
        private T[] stages = new T[8];

        public T this[int i]
        {
            get { return stages[i] == null ? (stages[i] = new T()) : stages[i]; }
        }
    }

    /// <summary>
    /// Keeps the states it is given and draws nothing.
    /// </summary>
    public class Device : IDisposable
    {
        public readonly Transforms Transform = new Transforms();
        public readonly RenderStateManager RenderState = new RenderStateManager();
        public readonly StageList<TextureStage> TextureState = new StageList<TextureStage>();
        public readonly StageList<Sampler> SamplerState = new StageList<Sampler>();

        public VertexFormats VertexFormat { get; set; }
        public IndexBuffer Indices { get; set; }

        /// <summary>
        /// SetTexture, SetStreamSource and the three Draw calls below do nothing in this stub,
        /// where Managed DirectX binds and renders.
        /// </summary>
        public void SetTexture(int stage, BaseTexture texture)
        {
        }

        public void SetStreamSource(int stream, VertexBuffer buffer, int offset)
        {
        }

        public void DrawUserPrimitives(PrimitiveType type, int primitiveCount, object vertices)
        {
        }

        public void DrawIndexedUserPrimitives(PrimitiveType type, int minIndex, int numVertices, int primitiveCount,
            object indices, bool sixteenBitIndices, object vertices)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType type, int baseVertex, int minIndex, int numVertices,
            int startIndex, int primitiveCount)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Measures text with the GDI+ font it wraps; drawing does nothing.
    /// </summary>
    public class Font : IDisposable
    {
        private static readonly Graphics measure = Graphics.FromImage(new Bitmap(1, 1));
        private System.Drawing.Font font;

        public Font(Device device, System.Drawing.Font font)
        {
            this.font = font;
        }

        /// <summary>
        /// Sprite and format are ignored: the size is GDI+'s measure of the text, rounded up, so it
        /// need not match what a Direct3D font would give.
        /// </summary>
        public Rectangle MeasureString(Sprite sprite, string text, DrawTextFormat format, int color)
        {
            SizeF s;
            lock (measure)
                s = measure.MeasureString(text ?? "", font);
            return new Rectangle(0, 0, (int)Math.Ceiling(s.Width), (int)Math.Ceiling(s.Height));
        }

        public Rectangle MeasureString(Sprite sprite, string text, DrawTextFormat format, Color color)
        {
            return MeasureString(sprite, text, format, color.ToArgb());
        }

        /// <summary>
        /// Draws nothing and returns only the measured height, as Direct3D returns the drawn text's
        /// height.
        /// </summary>
        public int DrawText(Sprite sprite, string text, int x, int y, int color)
        {
            return MeasureString(sprite, text, DrawTextFormat.None, color).Height;
        }

        public int DrawText(Sprite sprite, string text, int x, int y, Color color)
        {
            return DrawText(sprite, text, x, y, color.ToArgb());
        }

        public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, int color)
        {
            return MeasureString(sprite, text, format, color).Height;
        }

        public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
        {
            return DrawText(sprite, text, rect, format, color.ToArgb());
        }

        public void Dispose()
        {
        }
    }

    public class Sprite : IDisposable
    {
        public Matrix Transform = Matrix.Identity;

        public Sprite(Device device)
        {
        }

        public void Begin(SpriteFlags flags)
        {
        }

        public void End()
        {
        }

        public void Draw(Texture texture, Vector3 center, Vector3 position, int color)
        {
        }

        public void Dispose()
        {
        }
    }

    public struct SurfaceDescription
    {
        public int Width;
        public int Height;
    }

    public class Surface : IDisposable
    {
        public readonly SurfaceDescription Description;

        internal Surface(SurfaceDescription description)
        {
            Description = description;
        }

        public void Dispose()
        {
        }
    }

    public abstract class BaseTexture
    {
    }

    /// <summary>
    /// Size and one level of A8R8G8B8 memory that LockRectangle hands out.
    /// </summary>
    public class Texture : BaseTexture, IDisposable
    {
        private SurfaceDescription description;
        private IntPtr bits;

        /// <summary>
        /// Levels, usage, format and pool are ignored: this texture always has one level and no
        /// pixels until LockRectangle.
        /// </summary>
        public Texture(Device device, int width, int height, int levels, Usage usage, Format format, Pool pool)
        {
            description.Width = width;
            description.Height = height;
        }

        public bool Disposed { get; private set; }

        public SurfaceDescription GetLevelDescription(int level)
        {
            return description;
        }

        public Surface GetSurfaceLevel(int level)
        {
            return new Surface(description);
        }

        /// <summary>
        /// Pitch is always width times 4, whatever the format, and the same unmanaged block is
        /// returned on every lock until Dispose; unlocking does nothing.
        /// </summary>
        public GraphicsStream LockRectangle(int level, LockFlags flags, out int pitch)
        {
            pitch = description.Width * 4;
            if (bits == IntPtr.Zero)
                bits = Marshal.AllocHGlobal(pitch * description.Height);
            return new GraphicsStream(bits);
        }

        public void UnlockRectangle(int level)
        {
        }

        public void Dispose()
        {
            if (bits != IntPtr.Zero)
                Marshal.FreeHGlobal(bits);
            bits = IntPtr.Zero;
            Disposed = true;
        }
    }

    /// <summary>
    /// FromFile reads only the image's size: mip levels, filters and colour key are ignored and no
    /// pixels are loaded.
    /// </summary>
    public static class TextureLoader
    {
        /// <summary>
        /// A texture of the file's image size (or the given size when not 0); a missing or
        /// unreadable file throws.
        /// </summary>
        public static Texture FromFile(Device device, string path, int width, int height, int mipLevels, Usage usage,
            Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            // As on Windows, a backslash separates folders.
            using (Stream file = File.OpenRead(path.Replace('\\', System.IO.Path.DirectorySeparatorChar)))
            using (Image image = Image.FromStream(file))
                return new Texture(device, width == 0 ? image.Width : width, height == 0 ? image.Height : height,
                    1, usage, format, pool);
        }
    }

    public class VertexBuffer : IDisposable
    {
        /// <summary>
        /// This stub never raises Created, and SetData keeps nothing.
        /// </summary>
        public event EventHandler Created;

        public VertexBuffer(Type vertexType, int numVertices, Device device, Usage usage, VertexFormats format, Pool pool)
        {
        }

        public void SetData(object data, int offset, LockFlags flags)
        {
        }

        public void Dispose()
        {
        }
    }

    public class IndexBuffer : IDisposable
    {
        public event EventHandler Created;

        public IndexBuffer(Device device, int sizeInBytes, Usage usage, Pool pool, bool sixteenBitIndices)
        {
        }

        public void SetData(object data, int offset, LockFlags flags)
        {
        }

        public void Dispose()
        {
        }
    }

    public static class CustomVertex
    {
        public struct PositionColored
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
            public float X, Y, Z;
            public int Color;

            public PositionColored(float x, float y, float z, int color)
            {
                X = x; Y = y; Z = z; Color = color;
            }
        }

        public struct PositionTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;
            public float X, Y, Z, Tu, Tv;

            public PositionTextured(float x, float y, float z, float u, float v)
            {
                X = x; Y = y; Z = z; Tu = u; Tv = v;
            }

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }
        }

        public struct PositionNormalColored
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;
            public float X, Y, Z, Nx, Ny, Nz;
            public int Color;

            public PositionNormalColored(float x, float y, float z, float nx, float ny, float nz, int color)
            {
                X = x; Y = y; Z = z; Nx = nx; Ny = ny; Nz = nz; Color = color;
            }
        }

        public struct TransformedColored
        {
            public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse;
            public float X, Y, Z, Rhw;
            public int Color;

            public TransformedColored(float x, float y, float z, float rhw, int color)
            {
                X = x; Y = y; Z = z; Rhw = rhw; Color = color;
            }
        }

        public struct TransformedTextured
        {
            public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Texture1;
            public float X, Y, Z, Rhw, Tu, Tv;

            public TransformedTextured(float x, float y, float z, float rhw, float u, float v)
            {
                X = x; Y = y; Z = z; Rhw = rhw; Tu = u; Tv = v;
            }
        }

        public struct TransformedColoredTextured
        {
            public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse | VertexFormats.Texture1;
            public float X, Y, Z, Rhw, Tu, Tv;
            public int Color;
        }
    }
}
