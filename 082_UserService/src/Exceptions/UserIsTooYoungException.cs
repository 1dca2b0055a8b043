/*
 * Exception that carries a support token with its message and inner cause; the token is fixed at
 * construction.
 */
using System;

namespace UserService.Exceptions
{
    public class UserIsTooYoungException : Exception
    {
        /// <summary>
        /// Read-only; the constructor stores the token as passed, without checks.
        /// </summary>
        public string SupportToken { get; }

        public UserIsTooYoungException(string message, string supportToken, Exception innerException) : base(message, innerException)
        {
            SupportToken = supportToken;
        }
    }
}
