using System.Collections.Generic;
using Evtero.Graphics;

namespace Evtero.Images
{
    /// <summary>
    /// Which format a decoder should turn each stored pixel format into, for formats the device
    /// cannot take as they are (BGR into RGB, for instance). Formats not listed stay as stored.
    /// </summary>
    public class ImageConversionTable
    {
        private readonly Dictionary<SurfaceFormat, SurfaceFormat> _formats = new Dictionary<SurfaceFormat, SurfaceFormat>();

        public void SetInOutFormat(SurfaceFormat inFormat, SurfaceFormat outFormat)
        {
            _formats[inFormat] = outFormat;
        }

        public SurfaceFormat GetOutFormat(SurfaceFormat inFormat)
        {
            return _formats.TryGetValue(inFormat, out var outFormat) ? outFormat : inFormat;
        }
    }
}
