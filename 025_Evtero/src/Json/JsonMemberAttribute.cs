/*
 * Tags a property or field for JSON mapping, with its key name and required flag.
 */
using System;

namespace Evtero.Json
{
    public class JsonMemberAttribute : Attribute
    {
        public string Name;

        public bool IsRequired;

        public JsonMemberAttribute(string name)
        {
            Name = name;
        }
    }
}
