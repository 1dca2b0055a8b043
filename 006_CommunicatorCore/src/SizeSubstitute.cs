namespace Communicator.Core
{
    /// <summary>
    /// Plain copy of an Evtero.Size that serialises without the engine.
    /// </summary>
    public class SizeSubstitute
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public SizeSubstitute()
        {
        }

        public SizeSubstitute(Evtero.Size value)
        {
            Width = value.Width;
            Height = value.Height;
        }

        public Evtero.Size ToEvtero() => new Evtero.Size(Width, Height);
    }
}
