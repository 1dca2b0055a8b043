namespace Communicator.Core
{
    /// <summary>
    /// Plain copy of an Evtero.Color that serialises without the engine.
    /// </summary>
    public class ColorSubstitute
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public ColorSubstitute()
        {
        }

        public ColorSubstitute(Evtero.Color value)
        {
            R = value.R;
            G = value.G;
            B = value.B;
            A = value.A;
        }

        public Evtero.Color ToEvtero() => new Evtero.Color(R, G, B, A);
    }
}
