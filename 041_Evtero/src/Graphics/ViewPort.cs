namespace Evtero.Graphics
{
    /// <summary>
    /// Area of the target that drawing maps to, in target pixels with the origin top-left.
    /// </summary>
    public struct ViewPort
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;

        public ViewPort(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }
    }
}
