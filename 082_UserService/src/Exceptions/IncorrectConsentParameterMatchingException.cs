/*
 * Exception carrying only a message, for a consent parameter that fails to match.
 */
using System;

namespace UserService.Exceptions
{
    public class IncorrectConsentParameterMatchingException : Exception
    {
        public IncorrectConsentParameterMatchingException(string errorMessage) : base(errorMessage)
        {

        }
    }
}
