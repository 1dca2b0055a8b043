/*
 * Flag values passed to the native Bink calls. OpenBinkHandle combines several of them with
 * bitwise OR.
 */
namespace Evtero.Video.Bink {
    public class NativeConstants {
        /// <summary>
        /// Single-bit open flags. BINKCOPYALL excepted, each value in this file has one bit set or
        /// is a 3-bit code.
        /// </summary>
        public const int BINKYAINVERT = 0x0000800;
        public const int BINKFRAMERATE = 0x0001000;
        public const int BINKPRELOADALL = 0x0002000;
        public const int BINKSNDTRACK = 0x0004000;
        public const int BINKOLDFRAMEFORMAT = 0x0008000;
        public const int BINKRBINVERT = 0x0010000;
        public const int BINKGRAYSCALE = 0x0020000;
        public const int BINKNOSKIP = 0x0080000;
        public const int BINKALPHA = 0x0100000;
        public const int BINKNOFILLIOBUF = 0x0200000;
        public const int BINKSIMULATE = 0x0400000;
        public const int BINKFILEHANDLE = 0x0800000;
        public const int BINKIOSIZE = 0x1000000;
        public const int BINKIOPROCESSOR = 0x2000000;

        public const int BINKFROMMEMORY = 0x4000000;
        public const int BINKNOTHREADEDIO = 0x8000000;

        /// <summary>
        /// A second group in the low bits, which overlaps no open flag above.
        /// </summary>
        public const int BINKNOFRAMEBUFFERS = 0x400;
        public const int BINKNOYPLANE = 0x200;
        public const int BINKRUNNINGASYNC = 0x100;
        public const int BINKWILLLOOP = 0x80;
        public const int BINKDONTCLOSETHREADS = 0x40;
        public const int BINKFILEOFFSET = 0x20;

        /// <summary>
        /// These values reuse bits of the open flags: SLOW equals NOTHREADEDIO and DIRECT equals
        /// FROMMEMORY, so their meaning depends on which call receives them.
        /// </summary>
        public const int BINKSURFACEFAST = 0x0;
        public const int BINKSURFACESLOW = 0x08000000;
        public const int BINKSURFACEDIRECT = 0x4000000;

        /// <summary>
        /// unchecked is needed because 0x80000000 exceeds int.MaxValue. The next seven values are
        /// 3-bit codes 1 to 7 in bits 28 to 30, not independent bits; for example 2XW (0x3) equals
        /// 2XH|2XHI.
        /// </summary>
        public const int BINKCOPYALL = unchecked((int) 0x80000000);
        public const int BINKCOPY2XH = 0x10000000;
        public const int BINKCOPY2XHI = 0x20000000;
        public const int BINKCOPY2XW = 0x30000000;
        public const int BINKCOPY2XWH = 0x40000000;
        public const int BINKCOPY2XWHI = 0x50000000;
        public const int BINKCOPY1XI = 0x60000000;
        public const int BINKCOPYNOSCALING = 0x70000000;
    } 
}
