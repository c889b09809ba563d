/*
 * Exercises the GLContext API the same way on two kinds of context and prints what each reports,
 * then prints one colour passed through OpaqueTransform.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ManagedGL;

/// <summary>Creates a window and a bitmap context, makes each current, swaps and releases them.</summary>
static class Program
{
    static void Main()
    {
        // Nested usings dispose in reverse order: the bitmap context, then the window context,
        // then the form whose handle it was built on.
        using (Form form = new Form { ClientSize = new Size(320, 240) })
        using (GLContext window = new GLWindowContext(form.Handle, GLContext.Buffers.Back | GLContext.Buffers.Depth))
        using (GLContext bitmap = new GLBitmapContext(64, 48, GLContext.Buffers.Depth))
        {
            foreach (GLContext gl in new[] { window, bitmap })
            {
                gl.MakeCurrent();
                gl.SwapBuffers();
                Console.WriteLine("{0} {1}x{2}: current {3}, double-buffered {4}", gl.GetType().Name,
                    gl.Width, gl.Height, gl.IsCurrent(), gl.IsDoubleBuffered);
            }
        }
        Console.WriteLine("Opaque BGR of (10, 20, 30): {0}", new OpaqueTransform().Transform(Color.FromArgb(10, 20, 30)));
    }
}
