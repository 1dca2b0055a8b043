using System;

namespace ContentSystem
{
    /// <summary>
    /// A content node that is missing, already registered or still in use, or a scene that could
    /// not be loaded.
    /// </summary>
    public class ContentException : Exception
    {
        public ContentException(string message) : base(message)
        {
        }
    }
}
