using System;
namespace Evtero.TtfFont
{
    /// <summary>
    /// Owns one FreeType library instance. Fonts and resources share it through AddReference and
    /// Release.
    /// </summary>
    public class FreeTypeHandle : IDisposable
    {
        private readonly IntPtr _freeTypeLib;

        public FreeTypeHandle()
        {
            FreeTypeNative.Instance.InitFreeType(out _freeTypeLib);
        }

        public void Dispose()
        {
            // Frees the library directly, so every face created from it must be done before this.
            FreeTypeNative.Instance.DoneFreeType(_freeTypeLib);
        }

        /// <summary>
        /// Gets the handle to the underlying FreeType library structure.
        /// </summary>
        public IntPtr Handle
        {
            get { return _freeTypeLib; }
        }
    }
}
