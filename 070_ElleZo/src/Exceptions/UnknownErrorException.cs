namespace ElleZo.Exceptions
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The widget returned without an exit code; the message lists what it returned.
    /// </summary>
    public class UnknownErrorException : ElleZoException
    {
        public UnknownErrorException(IReadOnlyDictionary<string, string> result)
            : base("ElleZo returned no exit code, keys: " + string.Join(", ", result.Keys.OrderBy(k => k)))
        { }
    }
}
