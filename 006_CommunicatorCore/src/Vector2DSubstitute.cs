namespace Communicator.Core
{
    /// <summary>
    /// Plain copy of an Evtero.Vector2D that serialises without the engine.
    /// </summary>
    public class Vector2DSubstitute
    {
        public float X { get; set; }
        public float Y { get; set; }

        public Vector2DSubstitute()
        {
        }

        public Vector2DSubstitute(Evtero.Vector2D value)
        {
            X = value.X;
            Y = value.Y;
        }

        public Evtero.Vector2D ToEvtero() => new Evtero.Vector2D(X, Y);
    }
}
