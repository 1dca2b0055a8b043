/*
 * Declares another BrowserException subtype built the same way; its parameterless and
 * inner-exception constructors stay protected, reachable only from the class and its subclasses.
 */
using System;

namespace Browser.Ng.Exceptions
{
    public class BrowserUserCancelledException : BrowserException
    {
        public BrowserUserCancelledException(string message) : base(message)
        {
        }

        protected BrowserUserCancelledException()
        {
        }

        protected BrowserUserCancelledException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
