/*
 * Wraps a native SAIL configuration record held through a raw pointer and exposes its fields as
 * properties by reading and writing at fixed byte offsets from that pointer. Init loads the record
 * from a settings file through sailConfigInit. After that the getters return the loaded values,
 * and the setters write straight into native memory with no validation. ImageMap picks either a
 * fractional or a pixel rectangle according to a flag stored in the record. InnerConfig hands the
 * same pointer to other code in the assembly, and for that code the pointer becomes invalid once
 * Dispose frees the record.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ManagedSail
{
    public class SailConfig : IDisposable
    {
        private unsafe sailConfig* config;

        /// <summary>
        /// Allocates an empty record; Init fills it from a config file.
        /// </summary>
        public unsafe SailConfig()
        {
            config = (sailConfig*)NativeMethods.calloc(1, sizeof(sailConfig));
        }

        internal unsafe sailConfig* InnerConfig
        {
            get { return config; }
        }

        /// <summary>
        /// Both branches free the record and null the pointer, so a second Dispose finds null and
        /// does nothing.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {

            if (disposing)
            {
                // free managed resources and call Dispose on member variables
                if ( config != null)
                {
                    NativeMethods.free(config);
                    config = null;
                }
            }
            else
            {
                // free unmanaged resources
                if ( config != null)
                {
                    NativeMethods.free(config);
                    config = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Init(String fname)
        {
            unsafe
            {
                sbyte* cstr;
                // The file name is converted to a null-terminated ANSI buffer because
                // sailConfigInit takes a C string.
                IntPtr p = Marshal.StringToHGlobalAnsi(fname);
                cstr = (sbyte*)p.ToPointer();
                // Any nonzero return is treated as failure.
                if ( NativeMethods.sailConfigInit(config, cstr) != 0 )
                {
                    throw new Exception("Couldn't load initialization data from " + fname);
                }
            }
        }

        public String ApplicationName
        {
            get
            {
                unsafe
                {
                    String name;
                    sbyte* pname;


                    // new String(sbyte*) reads bytes up to the first zero and decodes them with
                    // the system ANSI code page.
                    pname = (sbyte*)((long) config + 436);//config->appName;
                    name = new String(pname);
                    return name;
                }
            }

            set
            {
                unsafe
                {
                    sbyte* cstr;
                    sbyte* dst;
                    IntPtr p = Marshal.StringToHGlobalAnsi(value);
                    cstr = (sbyte*)p.ToPointer();
                    dst = (sbyte*) ((long) config + 436);//config->appName;
                    // At most 255 bytes of value are copied into the record's own buffer of
                    // SAGE_NAME_LEN (256) bytes, in place, and the name always ends with a terminator.
                    NativeMethods.strncpy(dst, cstr, 255);
                    dst[255] = 0;
                }
            }

        }


        // Windows Position/Resolution
        public int WindowX
        {
            get
            {
                unsafe
                {
                    // Each window property reads or writes one 32-bit int in place; the offsets
                    // 1104 through 1116 step by 4, one field after another.
                    int* pX = (int*)((long) config + 1104);
                    return *pX;
                }
            }

            set
            {
                unsafe
                {
                    int* pX = (int*)((long) config + 1104);
                    *pX = value;
                }
            }
        }


        public int WindowY
        {
            get
            {
                unsafe
                {
                    int* pY = (int*)((long) config + 1108);
                    return *pY;
                }
            }

            set
            {
                unsafe
                {
                    int* pY = (int*)((long) config + 1108);
                    *pY = value;
                }
            }
        }

        public int WindowWidth
        {
            get
            {
                unsafe
                {
                    int* pW = (int*)((long) config + 1112);
                    return *pW;
                }
            }

            set
            {
                unsafe
                {
                    int* pW = (int*)((long) config + 1112);
                    *pW = value;
                }
            }
        }

        public int WindowHeight
        {
            get
            {
                unsafe
                {
                    int* pH = (int*)((long) config + 1116);
                    return *pH;
                }
            }

            set
            {
                unsafe
                {
                    int* pH = (int*)((long) config + 1116);
                    *pH = value;
                }
            }
        }


        // Pixel format
        public PixelFormat SagePixelFormat
        {
            get
            {
                unsafe
                {
                    int* pFlag = (int*)((long) config + 72);
                    // The stored int is cast to PixelFormat without a range check, so a value with
                    // no named member comes back as a bare number.
                    return (PixelFormat)(*pFlag);
                }
            }

            set
            {
                unsafe
                {
                    int* pFlag = (int*)((long) config + 72);
                    *pFlag = (int)value;
                }
            }
        }

        // Configuration stuffs

        public int ResolutionX
        {
            get
            {
                unsafe
                {
                    // Like the window properties, each resolution property reads or writes one int
                    // directly in the record.
                    int* pW = (int*)((long) config + 28);
                    return *pW;
                }
            }

            set
            {
                unsafe
                {
                    int* pW = (int*)((long) config + 28);
                    *pW = value;
   
                }
            }
        }

        public int ResolutionY
        {
            get
            {
                unsafe
                {
                    int* pH = (int*)((long) config + 32);
                    return *pH;
                }
            }

            set
            {
                unsafe
                {
                    int* pH = (int*)((long) config + 32);
                    *pH = value;
                }
            }
        }

        public SageRectangle ImageMap
        {
            get
            {
                unsafe
                {
                    SageRectangle rect;
                    int* pNormalized = (int*)((long) config + 44);

                    // A zero flag selects the float constructor, whose arguments fill left, right,
                    // bottom and top in that order; any other value selects the pixel constructor
                    // for x, y, width and height.
                    if (*pNormalized == 0)
                    {
                        float* pX = (float*)((long) config + 52);
                        float* pY = (float*)((long) config + 56);
                        float* pW = (float*)((long) config + 60);
                        float* pH = (float*)((long) config + 64);
                        rect = new SageRectangle(*pX, *pY, *pW, *pH);
                    }
                    else
                    {
                        int* pX = (int*)((long) config + 36);
                        int* pY = (int*)((long) config + 40);
                        int* pW = (int*)((long) config + 44);
                        int* pH = (int*)((long) config + 48);
                        rect = new SageRectangle(*pX, *pY, *pW, *pH);
                    }
                    // A new rect is built from the record on every read; editing it does not write
                    // back, and the property has no setter.
                    return rect;
                }
            }
        }

    }
}
