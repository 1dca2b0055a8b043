namespace Evtero.Graphics
{
    public enum GraphicsDeviceStatus
    {
        Lost,
        Normal
    }
}
