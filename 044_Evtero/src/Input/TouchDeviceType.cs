namespace Evtero.Input
{
    public enum TouchDeviceType
    {
        Touch,
        
        Mouse,

        Pen,

        Unknown
    }
}
