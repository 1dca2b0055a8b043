namespace Evtero.Graphics
{
    public enum GraphicsDeviceStatus
    {
        Lost,
        Normal,

        // The names the OpenGL code uses.
        Unavailable = Lost,
        Ready = Normal
    }
}
