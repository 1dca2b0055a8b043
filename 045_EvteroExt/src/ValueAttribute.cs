/*
 * Attribute that carries a single string in its public Value field.
 */
namespace Evtero.Ext
{
    using System;

    public class ValueAttribute : Attribute
    {
        public string Value;

        public ValueAttribute(string value)
        {
            this.Value = value;
        }
    }
}
