using System;
namespace ElleZo.Exceptions
{
    /// <summary>
    /// Derives from ElleZoException, so handlers catching the base type also catch the offline
    /// case.
    /// </summary>
    public class ElleZoNoInternetException : ElleZoException
    {
        public ElleZoNoInternetException()
        {
        }

        public ElleZoNoInternetException(string message) : base(message)
        { }

        public ElleZoNoInternetException(string message, Exception ex) : base(message, ex)
        { }
    }
}
