/*
 * An exception type that offers only a parameterless constructor, carrying no message.
 */
using System;

namespace UserService.Login.LoginOverRegistration.Registration
{
    public class InvalidAuthorizationDataException : Exception
    {
        public InvalidAuthorizationDataException()
        {
        }
    }
}
