using System;
using System.Drawing;
using System.Threading;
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
                GLContext gl = new GLWindowContext(form.Handle, GLContext.Buffers.Back | GLContext.Buffers.Depth);
                gl.MakeCurrent();
                gl.SwapBuffers();
                Assert.True(gl.IsCurrent());
                Assert.Equal(new[] { 200, 100 }, new[] { gl.Width, gl.Height });
                gl.Dispose();
                Assert.False(gl.IsInitialized);
                Assert.Throws<GLContextException>(() => gl.MakeCurrent());
                Assert.Throws<GLContextException>(() => gl.SwapBuffers());
            }
        }

        [Fact]
        public void BitmapContextHasItsDibSizeAndTakesOverTheThread()
        {
            using (GLContext a = new GLBitmapContext(64, 32, GLContext.Buffers.Depth))
            using (GLContext b = new GLBitmapContext(8, 8, GLContext.Buffers.Back))
            {
                Assert.Equal(new[] { 64, 32 }, new[] { a.Width, a.Height });
                Assert.False(a.IsDoubleBuffered);
                Assert.True(b.IsDoubleBuffered);
                a.MakeCurrent();
                a.SwapBuffers();
                b.MakeCurrent();
                Assert.False(a.IsCurrent());
                Assert.True(b.IsCurrent());
            }
        }

        [Fact]
        public void ContextCurrentOnAnotherThreadIsNotCurrentThereAndCannotBeMadeSo()
        {
            using (GLContext gl = new GLBitmapContext(4, 4, 0))
            {
                gl.MakeCurrent();
                bool current = true;
                Exception error = null;
                Thread t = new Thread(() => { current = gl.IsCurrent(); error = Record.Exception(() => gl.MakeCurrent()); });
                t.Start();
                t.Join();
                Assert.False(current);
                Assert.IsType<GLContextException>(error);
            }
        }

        [Fact]
        public void OpaqueTransformSwapsRedAndBlueAndDropsAlpha()
        {
            IRGB2RGBATransform t = new OpaqueTransform();
            Assert.Equal(Color.FromArgb(255, 3, 2, 1), t.Transform(Color.FromArgb(10, 1, 2, 3)));
        }
    }
}
