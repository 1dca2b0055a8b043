namespace Evtero.Input
{
    public enum SoftInputType
    {
        Default, Number, EmailAddress, Password, MultiLine
    }
}
