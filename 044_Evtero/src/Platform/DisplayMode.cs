/*
 * Describes one screen mode: pixel width and height, orientation, and the display cutout's safe
 * insets. The constructor sets all four insets to zero.
 */
namespace Evtero.Platform
{
    public struct DisplayMode
    {
        public ScreenOrientation Orientation;
        public int Width;
        public int Height;

        public DisplayCutout Cutout;

        public DisplayMode(int width, int height, ScreenOrientation orientation)
        {
            Orientation = orientation;

            Width = width;
            Height = height;
            
            Cutout.SafeInsetTop = 0;
            Cutout.SafeInsetBottom = 0;
            
            Cutout.SafeInsetLeft = 0;
            Cutout.SafeInsetRight = 0;
        }

        /// <summary>
        /// Builds a new Size from Width and Height on every read, so it always reflects the current
        /// field values.
        /// </summary>
        public Size Size
        {
            get { return new Size(Width, Height); }
        }
    }
}
