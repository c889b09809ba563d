/*
 * Stand-in for WGL/GDI (opengl32.dll, gdi32.dll, user32.dll), which exist on Windows only. It keeps
 * the handles ManagedGL works with as small records in unmanaged memory and follows the rules of
 * WGL that its callers meet: a rendering context needs a device context with a pixel format, a
 * context is current on at most one thread and each thread has at most one current context, and
 * deleting a context that is current on another thread fails. Nothing is drawn.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ManagedGL.Win32
{
    /// <summary>Window handle; only ever used as a pointer target.</summary>
    public struct HWND__ { }

    /// <summary>Device context: the pixel format set on it (0 = none yet).</summary>
    public struct HDC__
    {
        internal int pixelFormat;
    }

    /// <summary>Rendering context: its pixel format and the thread it is current on (0 = none).</summary>
    public struct HGLRC__
    {
        internal int pixelFormat;
        internal int thread;
    }

    /// <summary>Device-independent bitmap that a bitmap device context draws into.</summary>
    public struct DibSection
    {
        internal int width, height;
        internal IntPtr bits;
    }

    public static unsafe class GL
    {
        [ThreadStatic]
        private static IntPtr current;

        private static T* Alloc<T>() where T : unmanaged
        {
            T* p = (T*)Marshal.AllocHGlobal(sizeof(T));
            *p = default(T);
            return p;
        }

        public static HDC__* GetDC(HWND__* hwnd)
        {
            return Alloc<HDC__>();
        }

        public static int ReleaseDC(HWND__* hwnd, HDC__* hdc)
        {
            return DeleteDC(hdc);
        }

        public static HDC__* CreateCompatibleDC(HDC__* hdc)
        {
            return Alloc<HDC__>();
        }

        public static int DeleteDC(HDC__* hdc)
        {
            Marshal.FreeHGlobal((IntPtr)hdc);
            return 1;
        }

        /// <summary>Fills rect with left, top, right, bottom of the window's client area.</summary>
        public static int GetClientRect(HWND__* hwnd, int* rect)
        {
            Control c = Control.FromHandle((IntPtr)hwnd);
            if (c == null)
                return 0;
            rect[0] = rect[1] = 0;
            rect[2] = c.ClientSize.Width;
            rect[3] = c.ClientSize.Height;
            return 1;
        }

        /// <summary>Creates a 32-bit DIB of the given size for hdc to draw into.</summary>
        public static DibSection* Create_Dib(HDC__* hdc, int width, int height)
        {
            if (hdc == null || width <= 0 || height <= 0)
                return null;
            DibSection* dib = Alloc<DibSection>();
            dib->width = width;
            dib->height = height;
            dib->bits = Marshal.AllocHGlobal(width * height * 4);
            return dib;
        }

        public static void Delete_Dib(DibSection* dib)
        {
            Marshal.FreeHGlobal(dib->bits);
            Marshal.FreeHGlobal((IntPtr)dib);
        }

        public static int Get_DibWidth(DibSection* dib)
        {
            return dib->width;
        }

        public static int Get_DibHeight(DibSection* dib)
        {
            return dib->height;
        }

        /// <summary>
        /// Chooses and sets the pixel format for the buffer flags (ManagedGL.GLContext.Buffers) and
        /// target (window or bitmap). As in GDI, a device context takes one pixel format only.
        /// </summary>
        public static int Set_PixelFormat(HDC__* hdc, int buffers, bool toBitmap)
        {
            int format = (buffers & 0xF) | (toBitmap ? 0x10 : 0x20);
            if (hdc == null || (hdc->pixelFormat != 0 && hdc->pixelFormat != format))
                return 0;
            hdc->pixelFormat = format;
            return 1;
        }

        public static HGLRC__* wglCreateContext(HDC__* hdc)
        {
            if (hdc == null || hdc->pixelFormat == 0)
                return null;
            HGLRC__* rc = Alloc<HGLRC__>();
            rc->pixelFormat = hdc->pixelFormat;
            return rc;
        }

        public static HGLRC__* wglGetCurrentContext()
        {
            return (HGLRC__*)current;
        }

        public static int wglMakeCurrent(HDC__* hdc, HGLRC__* hglrc)
        {
            HGLRC__* old = (HGLRC__*)current;
            if (hglrc != null && (hdc == null || hdc->pixelFormat != hglrc->pixelFormat
                || (hglrc != old && hglrc->thread != 0)))
                return 0;
            if (old != null)
                old->thread = 0;
            if (hglrc != null)
                hglrc->thread = Thread.CurrentThread.ManagedThreadId;
            current = (IntPtr)hglrc;
            return 1;
        }

        public static int wglDeleteContext(HGLRC__* hglrc)
        {
            if (hglrc == null || (hglrc->thread != 0 && (IntPtr)hglrc != current))
                return 0;
            if ((IntPtr)hglrc == current)
                current = IntPtr.Zero;
            Marshal.FreeHGlobal((IntPtr)hglrc);
            return 1;
        }

        public static int SwapBuffers(HDC__* hdc)
        {
            return hdc != null && hdc->pixelFormat != 0 ? 1 : 0;
        }
    }
}
