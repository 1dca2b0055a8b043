namespace Evtero.Input
{
    public enum SoftInputType
    {
        Default, Number, EmailAddress, Password, MultiLine,
        // The name the V2 text block editor uses.
        Multiline = MultiLine
    }
}
