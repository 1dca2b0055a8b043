/*
 * Signals that the session can't be refreshed and sign-in is needed again.
 */
using System;

namespace UserService.Authorization
{
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException(string message)
            : base(message)
        {
        }
    }
}
