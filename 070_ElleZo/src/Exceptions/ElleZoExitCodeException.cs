namespace ElleZo.Exceptions
{
    /// <summary>
    /// The widget or the refresh endpoint finished with an exit code other than success.
    /// </summary>
    public class ElleZoExitCodeException : ElleZoException
    {
        public ElleZoExitCodeException(string code, string message) : base("ElleZo finished with exit code " + code + ": " + message)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
