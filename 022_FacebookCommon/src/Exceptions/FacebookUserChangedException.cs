using System;

namespace Facebook.Common.Exceptions
{
    /// <summary>
    /// Another user signed in than the one before; Authenticate must be called again.
    /// </summary>
    public class FacebookUserChangedException : Exception
    {
        public FacebookUserChangedException(string message) : base(message)
        {
        }
    }
}
