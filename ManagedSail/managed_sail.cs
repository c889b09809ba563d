/*
 * Declares enumerations only, with no logic; most members have explicit integer values, so each
 * name keeps its number whatever order the members are listed in.
 */
using System;

namespace ManagedSail {
    // Enumerations
    public enum AudioMode {
        /// <summary>
        /// Each value is a distinct power of two, so modes can be combined with bitwise OR; for
        /// example, Play | Read gives 6.
        /// </summary>
        Play           = 2,
        Capture        = 1,
        Write          = 8,
        Read           = 4,
        App            = 16,
        FwCapture      = 32
    }

    public enum CompressionType {
        NoCompression       = 0,
        RLE                 = 1,
        LUV                 = 2,
        DXT                 = 3,
    }

    public enum NetworkProtocol {
        TCP           = 0,
        UDP           = 1,
        LambdaStream  = 2,
    }

    public enum PixelFormat {
        Null                = 0,
        format555           = 1,
        format555_INV       = 2,
        format565           = 3,
        format565_INV       = 4,
        format888           = 5,
        format888_INV       = 6,
        format8888          = 7,
        format8888_INV      = 8,
        formatRLE           = 9,
        formatLUV           = 10,
        formatDXT           = 11,
        formatYUV           = 12
    }

    public enum RowOrder {
        /// <summary>
        /// With no explicit values, TopToBottom is 0, which is also the default, and BottomToTop is
        /// 1.
        /// </summary>
        TopToBottom,
        BottomToTop
    }

    public enum SampleFormat {
        Float32     = 0,
        Int16       = 1,
        Int8        = 2,
        Uint8       = 3,
    }

    public enum SwapBufferMode {
        /// <summary>
        /// These are also powers of two, so they can be combined; for example, Blocking | Backward
        /// gives 5.
        /// </summary>
        Blocking     = 1,
        NonBlocking  = 2,
        Backward     = 4,
    }

    public enum SyncType {
        None           = 0,
        AudioDriven    = 1,
        GraphicDriven  = 2,
    }
}
