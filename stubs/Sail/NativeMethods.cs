/*
 * Stand-in for SAGE's SAIL library (sail.dll) and the C runtime calls ManagedSail makes.
 * sailConfigInit really reads an application config file into the record. The file is plain text,
 * one "key value..." entry a line; '#' starts a comment and unknown keys are skipped:
 *   appName <name>                  window position and size:  winX, winY, winWidth, winHeight <int>
 *   resX <int>, resY <int>          pixFmt <int>  (ManagedSail.PixelFormat value)
 *   imageMap <x> <y> <w> <h>        pixel image map (ints)
 *   imageBounds <l> <r> <b> <t>     normalized image map (floats)
 * The display wall is a device: sailDequeueBuf hands out a frame buffer of the configured size,
 * and swapping takes the frame and streams it nowhere.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace ManagedSail
{
    /// <summary>Application config record; fields at the offsets ManagedSail.SailConfig reads.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 1120)]
    public unsafe struct sailConfig
    {
        [FieldOffset(28)] internal int resX;
        [FieldOffset(32)] internal int resY;
        [FieldOffset(36)] internal fixed int imageMap[4];
        [FieldOffset(52)] internal fixed float imageBounds[4];
        [FieldOffset(72)] internal int pixFmt;
        [FieldOffset(436)] internal fixed sbyte appName[SAGE_NAME_LEN];
        [FieldOffset(1104)] internal fixed int window[4];

        internal const int SAGE_NAME_LEN = 256;
    }

    /// <summary>Streaming handle; the frame buffer follows the record in the same block.</summary>
    public struct sail
    {
        internal int frameSize;
        internal int shutDown;
    }

    public static unsafe class NativeMethods
    {
        public static void* calloc(int count, int size)
        {
            IntPtr p = Marshal.AllocHGlobal(count * size);
            for (int i = 0; i < count * size; i++)
                ((byte*)p)[i] = 0;
            return (void*)p;
        }

        public static void free(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        public static sbyte* strncpy(sbyte* dst, sbyte* src, int count)
        {
            int i = 0;
            for (; i < count && src[i] != 0; i++)
                dst[i] = src[i];
            for (; i < count; i++)
                dst[i] = 0;
            return dst;
        }

        /// <summary>Reads the config file fname into config; 0 on success, -1 on failure.</summary>
        public static int sailConfigInit(sailConfig* config, sbyte* fname)
        {
            try
            {
                foreach (string line in File.ReadAllLines(new string(fname)))
                {
                    string[] f = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length < 2)
                        continue;
                    switch (f[0])
                    {
                        case "appName":
                            string name = line.Trim().Substring(7).Split('#')[0].Trim();
                            for (int i = 0; i < sailConfig.SAGE_NAME_LEN; i++)
                                config->appName[i] = i < name.Length ? (sbyte)name[i] : (sbyte)0;
                            break;
                        case "winX": config->window[0] = int.Parse(f[1]); break;
                        case "winY": config->window[1] = int.Parse(f[1]); break;
                        case "winWidth": config->window[2] = int.Parse(f[1]); break;
                        case "winHeight": config->window[3] = int.Parse(f[1]); break;
                        case "resX": config->resX = int.Parse(f[1]); break;
                        case "resY": config->resY = int.Parse(f[1]); break;
                        case "pixFmt": config->pixFmt = int.Parse(f[1]); break;
                        case "imageMap":
                            for (int i = 0; i < 4; i++)
                                config->imageMap[i] = int.Parse(f[i + 1]);
                            break;
                        case "imageBounds":
                            for (int i = 0; i < 4; i++)
                                config->imageBounds[i] = float.Parse(f[i + 1], CultureInfo.InvariantCulture);
                            break;
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>Opens the stream for an application; the frame buffer holds resX x resY pixels.</summary>
        public static sail* sailInit(sailConfig* config)
        {
            int[] bytesPerPixel = { 0, 2, 2, 2, 2, 3, 3, 4, 4, 3, 3, 3, 2 };
            int fmt = config->pixFmt;
            int size = config->resX * config->resY * (fmt > 0 && fmt < bytesPerPixel.Length ? bytesPerPixel[fmt] : 4);
            sail* s = (sail*)calloc(1, sizeof(sail) + size);
            s->frameSize = size;
            return s;
        }

        public static void* sailDequeueBuf(sail* s)
        {
            return s->shutDown != 0 ? null : (byte*)s + sizeof(sail);
        }

        /// <summary>Takes the frame; -1 when the stream is shut down or has no pixels to send.</summary>
        public static int sailSwapBufForMode(sail* s, int mode)
        {
            return s->shutDown != 0 || s->frameSize == 0 ? -1 : 0;
        }

        public static void sailShutdown(sail* s)
        {
            s->shutDown = 1;
        }
    }
}
