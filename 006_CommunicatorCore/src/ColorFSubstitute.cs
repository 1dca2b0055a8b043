namespace Communicator.Core
{
    /// <summary>
    /// Plain copy of an Evtero.ColorF that serialises without the engine.
    /// </summary>
    public class ColorFSubstitute
    {
        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }
        public float A { get; set; }

        public ColorFSubstitute()
        {
        }

        public ColorFSubstitute(Evtero.ColorF value)
        {
            R = value.R;
            G = value.G;
            B = value.B;
            A = value.A;
        }

        public Evtero.ColorF ToEvtero() => new Evtero.ColorF(R, G, B, A);
    }
}
