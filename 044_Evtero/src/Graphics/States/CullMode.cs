namespace Evtero.Graphics.States
{
    public enum CullMode
    {
        None,

        Front,

        Back
    }
}
