/*
 * Carries an engine rectangle's position and size as four settable integers, so it can be
 * serialised without the engine and rebuilt as an Evtero.Rectangle.
 */
namespace Communicator.Core
{
    /// <summary>
    /// Plain copy of an Evtero.Rectangle that serialises without the engine.
    /// </summary>
    public class RectangleSubstitute
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public RectangleSubstitute()
        {
        }

        public RectangleSubstitute(Evtero.Rectangle value)
        {
            X = value.X;
            Y = value.Y;
            Width = value.Width;
            Height = value.Height;
        }

        /// <summary>
        /// ConvertToEvteroType calls this whenever it is given a RectangleSubstitute.
        /// </summary>
        public Evtero.Rectangle ToEvtero() => new Evtero.Rectangle(X, Y, Width, Height);
    }
}
