/*
 * A 2D texture that allocates nothing but reports its surface size through Track while the device
 * is Normal, and withdraws it through UnTrack on context loss and on disposal.
 */
namespace Evtero.Graphics.NullGraphics
{
    public class NullTexture2D : Texture2D
    {
        public NullTexture2D(IGraphicsDevice device, SurfaceFormat format, MipmapArray mipmapArray, bool premultipliedAlpha) :
            base(device, format, mipmapArray.Descriptions, premultipliedAlpha)
        {
            Init();
        }

        protected override void OnContextReady()
        {
            Init();
        }

        protected override void OnContextLost()
        {
            DeInit();
        }

        protected override void SetDebugLabelInternal(string label)
        {
        }

        private void Init()
        {
            // Skipped when disposed or when the device is not Normal, so nothing is recorded
            // against a lost device.
            if (IsDisposed || GraphicsDevice.Status != GraphicsDeviceStatus.Normal)
                return;

            Track(SurfaceSize(Format, Width, Height, LevelDescriptions.Length));
        }

        private void DeInit()
        {
            if (IsDisposed || GraphicsDevice.Status != GraphicsDeviceStatus.Normal)
                return;

            UnTrack(SurfaceSize(Format, Width, Height, LevelDescriptions.Length));
        }

        protected override void Dispose(bool disposing)
        {
            // Only explicit disposal withdraws the size, and DeInit runs before base.Dispose.
            if (disposing)
            {
                DeInit();
            }
            base.Dispose(disposing);
        }
    }
}
