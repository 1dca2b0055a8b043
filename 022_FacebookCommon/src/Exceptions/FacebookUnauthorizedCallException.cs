using System;

namespace Facebook.Common.Exceptions
{
    /// <summary>
    /// A call was refused because no user is signed in or the token is no longer valid.
    /// </summary>
    public class FacebookUnauthorizedCallException : Exception
    {
        public FacebookUnauthorizedCallException(string message) : base(message)
        {
        }
    }
}
