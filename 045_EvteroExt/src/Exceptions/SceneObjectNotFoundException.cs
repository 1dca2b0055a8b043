/*
 * Declares the exception that SceneExtensions throws when an id lookup finds nothing.
 */
using System;

namespace Evtero.Ext.Exceptions
{
    public class SceneObjectNotFoundException : Exception
    {
        public SceneObjectNotFoundException(string message) : base(message)
        {
        }
    }
}
