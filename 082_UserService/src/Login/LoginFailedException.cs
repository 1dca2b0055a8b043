using System;

namespace UserService.Login
{
    /// <summary>
    /// The stored session cannot be renewed; the user has to sign in again.
    /// </summary>
    public class LoginFailedException : Exception
    {
        public LoginFailedException(string message)
            : base(message)
        {
        }

        public LoginFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
