/*
 * Exception carrying only a message, for an incorrect consent parameter key.
 */
using System;

namespace UserService.Exceptions
{
    public class IncorrectConsentParameterKeyException : Exception
    {
        public IncorrectConsentParameterKeyException(string errorMessage) : base(errorMessage)
        {

        }
    }
}
