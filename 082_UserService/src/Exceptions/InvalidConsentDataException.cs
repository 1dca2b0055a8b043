/*
 * Exception carrying only a message, for consent data that is invalid.
 */
using System;

namespace UserService.Exceptions
{
    public class InvalidConsentDataException : Exception
    {
        public InvalidConsentDataException(string errorMessage) : base(errorMessage)
        {

        }
    }
}
