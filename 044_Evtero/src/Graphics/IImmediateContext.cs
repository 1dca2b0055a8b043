/*
 * Device context that can also be reset and can copy a render-target region into a DataBlock.
 */
using Evtero.Utils;

namespace Evtero.Graphics
{
    public interface IImmediateContext : IDeviceContext
    {
        void Reset();
        void CopyToDataBlock(RenderTarget2D source, Rectangle rectangle, DataBlock destination);
    }
}
