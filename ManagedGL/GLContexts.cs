/*
 * The window and bitmap halves of the partial context classes: each constructor gets a device
 * context (from the window, or a memory one holding a DIB section of the given size), sets the
 * pixel format for the buffer flags and creates the rendering context on it. Release frees what
 * the constructor created after the base class has deleted the rendering context.
 */
using System;
using ManagedGL.Win32;

namespace ManagedGL
{
    public partial class GLWindowContext {
        unsafe public GLWindowContext(IntPtr window, Buffers buffers)
            : base(buffers) {
            hwnd = (HWND__*)window;
            hdc = GL.GetDC(hwnd);
            if (hdc == null || GL.Set_PixelFormat(hdc, (int)buffers, false) == 0
                || (hglrc = GL.wglCreateContext(hdc)) == null) {
                Release();
                throw new GLContextException("Failed to create a rendering context for the window");
            }
        }

        public override unsafe int Width {
            get {int* r = stackalloc int[4]; GL.GetClientRect(hwnd, r); return r[2] - r[0];}
        }

        public override unsafe int Height {
            get {int* r = stackalloc int[4]; GL.GetClientRect(hwnd, r); return r[3] - r[1];}
        }

        unsafe protected override void Release() {
            base.Release();
            if (hdc != null) {
                GL.ReleaseDC(hwnd, hdc);
                hdc = null;
            }
        }
    }

    public partial class GLBitmapContext {
        unsafe public GLBitmapContext(int width, int height, Buffers buffers)
            : base(buffers) {
            hdc = GL.CreateCompatibleDC(null);
            bitmap = GL.Create_Dib(hdc, width, height);
            if (bitmap == null || GL.Set_PixelFormat(hdc, (int)buffers, true) == 0
                || (hglrc = GL.wglCreateContext(hdc)) == null) {
                Release();
                throw new GLContextException("Failed to create a rendering context for the bitmap");
            }
        }

        unsafe protected override void Release() {
            base.Release();
            if (hdc != null) {
                GL.DeleteDC(hdc);
                hdc = null;
            }
            if (bitmap != null) {
                GL.Delete_Dib(bitmap);
                bitmap = null;
            }
        }
    }
}
