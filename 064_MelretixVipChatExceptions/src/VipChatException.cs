/*
 * Common base exception type, so callers can catch its subclasses together.
 */
using System;

namespace Melretix.VipChat.Exceptions
{
    public class VipChatException : Exception
    {
        // constructors

        public VipChatException ( String message ) : base( message ) { }

        /// <summary>
        /// Keeps the cause as InnerException.
        /// </summary>
        public VipChatException ( String message, Exception e ) : base( message, e ) { }
    }
}
