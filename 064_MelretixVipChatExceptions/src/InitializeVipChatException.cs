/*
 * Wraps a causing exception with a message, so catching VipChatException also catches this type.
 */
using System;

namespace Melretix.VipChat.Exceptions
{
    public class InitializeVipChatException : VipChatException
    {
        // constructors

        public InitializeVipChatException ( String message, Exception innerException ) : base( message, innerException ) { }
    }
}
