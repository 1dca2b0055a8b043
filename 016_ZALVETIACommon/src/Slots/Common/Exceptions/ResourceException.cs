using System;

namespace Slots.Common.Exceptions
{
    /// <summary>
    /// A scene or other resource that the game needs could not be loaded.
    /// </summary>
    public class ResourceException : Exception
    {
        public ResourceException(string message)
            : base(message)
        {
        }
    }
}
