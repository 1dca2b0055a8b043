/*
 * Exception subclass that only forwards a message, and optionally an inner exception, to
 * Exception.
 */
namespace Evtero.Src.Utils
{
    using System;

    public class GuardException : Exception
    {
        public GuardException(string message) : base(message)
        {
        }

        public GuardException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
