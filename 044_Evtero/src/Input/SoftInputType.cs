namespace Evtero.Input
{
    public enum SoftInputType
    {
        Default, Number, EmailAddress, Password, MultiLine,
        // The name the V2 text block editor uses.
        Multiline = MultiLine,
        // The name the lobby's e-mail field uses.
        Email = EmailAddress
    }
}
