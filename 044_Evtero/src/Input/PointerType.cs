namespace Evtero.Input
{
    public enum PointerType
    {
        Arrow, Hand,
        // Nothing hovered: the platform shows its own default pointer.
        None
    }
}
