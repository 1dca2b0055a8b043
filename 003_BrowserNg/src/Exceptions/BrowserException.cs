using System;

namespace Browser.Ng.Exceptions
{
    // Inherit from this to build up more customized exceptions
    public abstract class BrowserException : Exception
    {
        /// <summary>
        /// Protected because the class is abstract; each subclass picks which of these constructors
        /// to expose publicly.
        /// </summary>
        protected BrowserException()
        {
        }

        protected BrowserException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected BrowserException(string message) : base(message)
        {
        }
    }
}
