/*
 * An exception type whose only constructor passes a message and inner cause to Exception.
 */
using System;

namespace Nucleus
{
    public class UnexpectedNucleusException : Exception
    {
        public UnexpectedNucleusException(string message, Exception cause) : base(message, cause)
        {
        }
    }
}
