/*
 * The config is read first since the window, the frame size and the Sail all come from it; each
 * swap mode then gets the same frame copied into the Sail's buffer, and Shutdown runs before the
 * Sail and then the config are disposed.
 */
using System;
using System.Runtime.InteropServices;
using ManagedSail;

/// <summary>Loads a SAGE application config, then streams one gradient frame in each swap mode.</summary>
static class Program
{
    static void Main(string[] args)
    {
        string file = args.Length > 0 ? args[0] : AppDomain.CurrentDomain.BaseDirectory + "sample.conf";
        using (SailConfig config = new SailConfig())
        {
            config.Init(file);
            Console.WriteLine("{0}: window {1},{2} {3}x{4}, resolution {5}x{6}, {7}", config.ApplicationName,
                config.WindowX, config.WindowY, config.WindowWidth, config.WindowHeight,
                config.ResolutionX, config.ResolutionY, config.SagePixelFormat);
            using (Sail sail = new Sail(config))
            {
                // Three bytes per pixel; for example, a 1024x768 resolution gives 2,359,296 bytes.
                byte[] frame = new byte[config.ResolutionX * config.ResolutionY * 3];
                for (int i = 0; i < frame.Length; i++)
                    frame[i] = (byte)i;
                foreach (SwapBufferMode mode in Enum.GetValues(typeof(SwapBufferMode)))
                {
                    Marshal.Copy(frame, 0, sail.GetBuffer(), frame.Length);
                    sail.SwapBuffer(mode);
                    Console.WriteLine("Swapped a {0}-byte frame, {1}", frame.Length, mode);
                }
                sail.Shutdown();
            }
        }
        Console.WriteLine("Timings appended to managedsail.txt");
    }
}
