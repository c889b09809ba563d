/*
 * Wraps a native SAIL streaming handle: GetBuffer exposes a native pixel buffer as an IntPtr,
 * SwapBuffer passes it on through sailSwapBufForMode and logs how long that took, and Shutdown and
 * Dispose end the link.
 */
using System;

namespace ManagedSail
{
    public class Sail : IDisposable
    {
        unsafe private sail* _sail;
        private SailConfig config;

        /// <summary>
        /// Opens the stream for the application that config describes; config must stay alive
        /// while this object is used.
        /// </summary>
        public unsafe Sail(SailConfig config)
        {
            this.config = config;
            _sail = NativeMethods.sailInit(config.InnerConfig);
        }

        protected virtual unsafe void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // free managed resources and call Dispose on member variables
               if ( _sail != null)
                {
                    // Release runs after the native free, which lets a subclass add its own
                    // cleanup.
                    NativeMethods.free(_sail);
                    _sail = null;
                    Release();
                }
            }
            else
            {
                // free unmanaged resources
                if ( _sail != null)
                {
                    NativeMethods.free(_sail);
                    _sail = null;
                    Release();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        public IntPtr GetBuffer()
        {
            IntPtr bp;
            unsafe
            {
                void* pBytes;
                pBytes = NativeMethods.sailDequeueBuf(_sail);
                // The pointer is wrapped without copying; this class never frees it, and its size
                // is not known on the managed side.
                bp = new IntPtr(pBytes);
                return bp;
            }
        }


        public void SwapBuffer(SwapBufferMode swapMode)
        {
            System.IO.StreamWriter fp = null;

            unsafe
            {
                int result;
                DateTime start = DateTime.Now;

                
                // The swap mode enum is passed as its int value, and only this native call is
                // timed.
                result = NativeMethods.sailSwapBufForMode(_sail, (int)swapMode);
                TimeSpan elapsed = DateTime.Now - start;

                // Every call appends one timing line to managedsail.txt in the current working
                // directory before the result is checked, so failed swaps are logged too.
                fp = System.IO.File.AppendText("managedsail.txt");

                fp.WriteLine("SwapBuffer takes {0} ms", elapsed.TotalMilliseconds);

                fp.Close();
  
                // A negative result means this node is not set up to stream pixels, and it is
                // turned into an exception.
                if (result < 0)
                {
                    throw new Exception("Cannot swap buffers: this node is not configured to stream pixels");
                }
            }
        }

        public void Shutdown()
        {
            unsafe
            {
                // Shutdown does not free _sail; freeing is left to Dispose.
                NativeMethods.sailShutdown(_sail);
            }
        }

        /// <summary>
        /// Empty hook called from Dispose once the native handle is freed.
        /// </summary>
        protected virtual void Release()
        {
            
        }
    }
}
