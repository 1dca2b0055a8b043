using System;

namespace Slots.Common.Exceptions
{
    /// <summary>
    /// A state the code's data does not allow (an id that no table holds), raised for the error
    /// reports rather than passed over.
    /// </summary>
    public class AnalyticException : Exception
    {
        public AnalyticException(string message)
            : base(message)
        {
        }
    }
}
