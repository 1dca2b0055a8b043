using System;
namespace ElleZo.Exceptions
{
    /// <summary>
    /// The widget page could not be loaded.
    /// </summary>
    public class ElleZoWidgetOpenException : ElleZoException
    {
        public ElleZoWidgetOpenException(string message, Exception ex) : base(message, ex)
        { }
    }
}
