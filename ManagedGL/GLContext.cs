/*
 * Holds a native rendering-context handle and device-context handle that subclasses fill in, and
 * checks both before making the context current, testing whether it is current or swapping
 * buffers. Any failure is thrown as GLContextException. Buffer options are kept as flags. Width
 * and height come from the subclasses, and the bitmap variant reads them from its DIB section.
 * Dispose runs Release, which unbinds the context from the calling thread when it is current and
 * then deletes it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ManagedGL.Win32;

namespace ManagedGL
{
    public class GLContextException : Exception
    {
        public GLContextException(string message)
            : base(message)
        { }
    }

    public abstract class GLContext : IDisposable {
        [Flags]
        public enum Buffers {
            Back    = 0x1,
            Alpha   = 0x8,
            Depth   = 0x2,
            Stencil = 0x4
        }

        unsafe protected HGLRC__* hglrc;
        unsafe protected HDC__* hdc;

        protected Buffers buffers;

        unsafe protected GLContext(Buffers buffers) {
            this.buffers = buffers;
            // Both handles start null, so every checked operation throws until a subclass sets
            // them.
            this.hglrc = null;
            this.hdc = null;
        }

        unsafe public void SwapBuffers() {
            VerifyInitialized();
            if (GL.SwapBuffers(hdc) == 0)
                throw new GLContextException("SwapBuffers() failed");
        }

        unsafe public void MakeCurrent() {
            VerifyInitialized();
            // The native make-current call is skipped when this context is already current on the
            // calling thread.
            if (GL.wglGetCurrentContext() != hglrc)
                if (GL.wglMakeCurrent(hdc, hglrc) == 0)
                    throw new GLContextException("Failed to make this context current");
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool IsCurrent() {
            VerifyInitialized();
            return GL.wglGetCurrentContext() == hglrc;
        }

        public virtual void Dispose()
        {
            Release();
            GC.SuppressFinalize(this);
        }

        unsafe public bool IsInitialized {
            [return:MarshalAs(UnmanagedType.U1)]
            get {
                return (hglrc != null) && (hdc != null);
            }
        }

        public bool IsDoubleBuffered {
            [return:MarshalAs(UnmanagedType.U1)]
            get {
                // Only the Back flag is tested here; the Depth, Stencil and Alpha flags are stored
                // but not read in this class.
                return (buffers & Buffers.Back) != 0;
            }
        }

        unsafe protected virtual void Release() {
            if (hglrc != null) {
                // The context is unbound first when this thread has it current. Only hglrc is
                // cleared, but that alone makes IsInitialized false.
                if (GL.wglGetCurrentContext() == hglrc)
                    GL.wglMakeCurrent(null, null);
                GL.wglDeleteContext(hglrc);
                hglrc = null;
            }
        }

        abstract public int Width {get; }
        abstract public int Height {get; }

        unsafe protected void VerifyInitialized() {
            if (hglrc == null || hdc == null)
                throw new GLContextException("Context is not initialized or already have been disposed");
        }
    }

    public partial class GLWindowContext : GLContext {
        unsafe protected HWND__* hwnd;
    }

    public partial class GLBitmapContext : GLContext {
        unsafe protected DibSection *bitmap;

        public override unsafe int Width {
            // The size comes from the DIB section behind bitmap rather than from a window.
            get {return GL.Get_DibWidth(bitmap);}
        }

        public override unsafe int Height {
            get {return GL.Get_DibHeight(bitmap);}
        }
    }
}
