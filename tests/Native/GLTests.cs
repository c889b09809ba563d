/*
 * Exercises the managed GL contexts and a colour transform. A window context is created on a
 * form's handle and a bitmap context on a size of its own. Each is made current and swapped, and
 * its size is checked; the window context is then disposed to check that it refuses further use.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ManagedGL;
using Xunit;

namespace Tests.Native
{
    public class GLTests
    {
        [Fact]
        public void WindowContextIsMadeCurrentSwappedAndReleased()
        {
            using (Form form = new Form { ClientSize = new Size(200, 100) })
            {
                // Back and depth buffers are requested on the form's handle.
                GLContext gl = new GLWindowContext(form.Handle, GLContext.Buffers.Back | GLContext.Buffers.Depth);
                gl.MakeCurrent();
                gl.SwapBuffers();
                Assert.True(gl.IsCurrent());
                // The context size follows the form's client area.
                Assert.Equal(new[] { 200, 100 }, new[] { gl.Width, gl.Height });
                gl.Dispose();
                Assert.False(gl.IsInitialized);
                // After Dispose the context rejects both calls instead of acting on a released
                // context.
                Assert.Throws<GLContextException>(() => gl.MakeCurrent());
                Assert.Throws<GLContextException>(() => gl.SwapBuffers());
            }
        }

        [Fact]
        public void BitmapContextHasItsDibSizeAndIsMadeCurrent()
        {
            using (GLContext gl = new GLBitmapContext(64, 32, GLContext.Buffers.Depth))
            {
                Assert.Equal(new[] { 64, 32 }, new[] { gl.Width, gl.Height });
                // Only a depth buffer was requested, so the context is not double-buffered, yet
                // SwapBuffers is still accepted.
                Assert.False(gl.IsDoubleBuffered);
                gl.MakeCurrent();
                gl.SwapBuffers();
                Assert.True(gl.IsCurrent());
            }
        }

        [Fact]
        public void OpaqueTransformSwapsRedAndBlueAndDropsAlpha()
        {
            IRGB2RGBATransform t = new OpaqueTransform();
            // Red and blue swap places and alpha becomes 255 whatever it was.
            Assert.Equal(Color.FromArgb(255, 3, 2, 1), t.Transform(Color.FromArgb(10, 1, 2, 3)));
        }
    }
}
