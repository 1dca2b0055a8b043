namespace Evtero.Graphics.States
{
    public enum CullMode
    {
        None,

        Front,

        Back,

        // The names the OpenGL code uses: counter-clockwise faces are the back ones.
        CullCounterClockwiseFace = Back,
        CullClockwiseFace = Front
    }
}
