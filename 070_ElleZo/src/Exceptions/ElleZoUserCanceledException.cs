namespace ElleZo.Exceptions
{
    /// <summary>
    /// The player closed the widget or cancelled in it.
    /// </summary>
    public class ElleZoUserCanceledException : ElleZoException
    {
        public ElleZoUserCanceledException(string message) : base(message)
        { }
    }
}
