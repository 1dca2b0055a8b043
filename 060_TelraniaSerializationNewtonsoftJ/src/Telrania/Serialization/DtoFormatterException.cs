using System;

namespace Telrania.Serialization
{
    /// <summary>
    /// Thrown by an IDtoFormatter when a value cannot be encoded or decoded; the formatter's own
    /// error is the inner exception.
    /// </summary>
    public class DtoFormatterException : Exception
    {
        public DtoFormatterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
