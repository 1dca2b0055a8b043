using System;
namespace ElleZo.Exceptions
{
    /// <summary>
    /// Base of the errors the ElleZo sign-in raises.
    /// </summary>
    public class ElleZoException : Exception
    {
        public ElleZoException()
        {
        }

        public ElleZoException(string message) : base(message)
        { }

        public ElleZoException(string message, Exception ex) : base(message, ex)
        { }
    }
}
