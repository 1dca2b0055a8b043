/*
 * Declares an exception for lengths that are not equal, with or without a message.
 */
using System;
namespace Evtero.Ext.Exceptions
{
    public class LengthsAreNotEqualsException : Exception
    {
        public LengthsAreNotEqualsException()
        {
        }

        public LengthsAreNotEqualsException(string message) : base(message)
        {
        }
    }
}
