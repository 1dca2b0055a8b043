using System;

namespace Facebook.Common.Exceptions
{
    /// <summary>
    /// The user cancelled the sign-in.
    /// </summary>
    public class FacebookUserCancelledException : Exception
    {
        public FacebookUserCancelledException(string message) : base(message)
        {
        }
    }
}
