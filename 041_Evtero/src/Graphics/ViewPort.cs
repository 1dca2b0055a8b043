using System;

namespace Evtero.Graphics
{
    /// <summary>
    /// Area of the target that drawing maps to, in target pixels with the origin top-left, and
    /// the mappings between a coordinate system (projection planes) and screen pixels.
    /// </summary>
    public struct ViewPort
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;

        public static readonly ViewPort Empty = new ViewPort();

        public ViewPort(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The viewport that shows coordinateSystem on a screen of width x height. None stretches
        /// it over the screen; LetterBox keeps its aspect inside the screen with bars around;
        /// PanScan keeps its aspect over the whole screen and shrinks coordinateSystem, about its
        /// centre, to the part that is seen.
        /// </summary>
        public static ViewPort CreateViewPort(int width, int height, ref RectangleF coordinateSystem, AspectMode mode)
        {
            float scaleX = width / coordinateSystem.Width;
            float scaleY = height / coordinateSystem.Height;
            switch (mode)
            {
                case AspectMode.LetterBox:
                {
                    float scale = Math.Min(scaleX, scaleY);
                    int w = (int)(coordinateSystem.Width * scale + 0.5f);
                    int h = (int)(coordinateSystem.Height * scale + 0.5f);
                    return new ViewPort((width - w) / 2, (height - h) / 2, w, h);
                }
                case AspectMode.PanScan:
                {
                    float scale = Math.Max(scaleX, scaleY);
                    float visibleWidth = width / scale;
                    float visibleHeight = height / scale;
                    coordinateSystem = new RectangleF(
                        coordinateSystem.X + (coordinateSystem.Width - visibleWidth) * 0.5f,
                        coordinateSystem.Y + (coordinateSystem.Height - visibleHeight) * 0.5f,
                        visibleWidth, visibleHeight);
                    return new ViewPort(0, 0, width, height);
                }
                default:
                    return new ViewPort(0, 0, width, height);
            }
        }

        /// <summary>
        /// The pixels of viewPort that the rectangle world of the planes' coordinates covers,
        /// widened to whole pixels.
        /// </summary>
        public static void ScreenRectangle(ref RectangleF world, ref RectangleF planes, ref ViewPort viewPort, ref Rectangle result)
        {
            Map(ref world, ref planes, viewPort.Left, viewPort.Top, viewPort.Width, viewPort.Height,
                out int left, out int top, out int right, out int bottom);
            result = new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// The viewport on the client rectangle that the rectangle world of the planes'
        /// coordinates covers.
        /// </summary>
        public static void ScreenRectangle(ref RectangleF world, ref RectangleF planes, ref Rectangle client, out ViewPort result)
        {
            Map(ref world, ref planes, client.X, client.Y, client.Width, client.Height,
                out int left, out int top, out int right, out int bottom);
            result = new ViewPort(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// A point on the screen in the units of coordinateSystem, as shown through viewPort.
        /// </summary>
        public static void ProjectionVector(ref Vector2D screen, ref RectangleF coordinateSystem, ref ViewPort viewPort, ref Vector2D result)
        {
            float x = coordinateSystem.X + (screen.X - viewPort.Left) * coordinateSystem.Width / viewPort.Width;
            float y = coordinateSystem.Y + (screen.Y - viewPort.Top) * coordinateSystem.Height / viewPort.Height;
            result.X = x;
            result.Y = y;
        }

        private static void Map(ref RectangleF world, ref RectangleF planes, int left, int top, int width, int height,
            out int resultLeft, out int resultTop, out int resultRight, out int resultBottom)
        {
            float scaleX = width / planes.Width;
            float scaleY = height / planes.Height;
            resultLeft = left + (int)Math.Floor((world.X - planes.X) * scaleX);
            resultTop = top + (int)Math.Floor((world.Y - planes.Y) * scaleY);
            resultRight = left + (int)Math.Ceiling((world.X + world.Width - planes.X) * scaleX);
            resultBottom = top + (int)Math.Ceiling((world.Y + world.Height - planes.Y) * scaleY);
        }
    }
}
