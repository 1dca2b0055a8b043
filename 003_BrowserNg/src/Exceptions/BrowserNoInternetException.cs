/*
 * Declares a BrowserException subtype whose only public constructor takes a message, so code
 * outside its subclasses must always supply one.
 */
using System;

namespace Browser.Ng.Exceptions
{
    public class BrowserNoInternetException : BrowserException
    {
        public BrowserNoInternetException(string message) : base(message)
        {
        }

        protected BrowserNoInternetException()
        {
        }

        protected BrowserNoInternetException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
