/*
 * Stand-in for WGL/GDI (opengl32.dll, gdi32.dll, user32.dll), which exist on Windows only. It keeps
 * the handles ManagedGL works with as small records in unmanaged memory and the current rendering
 * context of each thread. Nothing is drawn.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ManagedGL.Win32
{
    /// <summary>Window handle; only ever used as a pointer target.</summary>
    public struct HWND__ { }

    /// <summary>Device context; only ever used as a pointer target.</summary>
    public struct HDC__ { }

    /// <summary>Rendering context; only ever used as a pointer target.</summary>
    public struct HGLRC__ { }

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

        /// <summary>Sets the pixel format for the buffer flags (ManagedGL.GLContext.Buffers) and target.</summary>
        public static int Set_PixelFormat(HDC__* hdc, int buffers, bool toBitmap)
        {
            return 1;
        }

        public static HGLRC__* wglCreateContext(HDC__* hdc)
        {
            return Alloc<HGLRC__>();
        }

        public static HGLRC__* wglGetCurrentContext()
        {
            return (HGLRC__*)current;
        }

        public static int wglMakeCurrent(HDC__* hdc, HGLRC__* hglrc)
        {
            current = (IntPtr)hglrc;
            return 1;
        }

        public static int wglDeleteContext(HGLRC__* hglrc)
        {
            Marshal.FreeHGlobal((IntPtr)hglrc);
            return 1;
        }

        public static int SwapBuffers(HDC__* hdc)
        {
            return 1;
        }
    }
}
