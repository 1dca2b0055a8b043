/*
 * Exception that carries only a message and passes it to the base Exception.
 */
namespace SecureStorage
{
    using System;

    public class SecureStorageException : Exception
    {
        public SecureStorageException(string message)
            : base(message)
        {
        }
    }
}
