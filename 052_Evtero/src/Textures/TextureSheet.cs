/*
 * Owns an array of texture frames: disposing the sheet disposes every frame, which releases each
 * frame's texture reference.
 */
namespace Evtero.Textures
{
    public class TextureSheet : DisposableResource
    {
        public readonly TextureFrame[] FrameArray;

        public TextureSheet(TextureFrame[] frameArray)
        {
            FrameArray = frameArray;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                for (var i = 0; i < FrameArray.Length; i++)
                {
                    FrameArray[i].Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
