namespace Evtero.Input
{
    public enum TouchDeviceType
    {
        Touch,
        
        Mouse,

        Pen,

        Unknown,

        // The name the automation communicator uses.
        TouchScreen = Touch
    }
}
