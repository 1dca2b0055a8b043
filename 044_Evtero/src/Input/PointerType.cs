namespace Evtero.Input
{
    public enum PointerType
    {
        Arrow, Hand
    }
}
