/*
 * Declares the exception that StateHelpers throws when a state id is missing.
 */
using System;

namespace Evtero.Ext.Exceptions
{
    public class StateNotFoundException : Exception
    {
        public StateNotFoundException(string message) : base(message)
        {
        }
    }
}
