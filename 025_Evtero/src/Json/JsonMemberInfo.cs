using System;

namespace Evtero.Json
{
    /// <summary>
    /// A property or field that a JsonMemberAttribute names: its JSON name, its type, whether the
    /// JSON must hold it, and how to set it on an instance.
    /// </summary>
    public class JsonMemberInfo
    {
        public string Name;
        public Type Type;
        public bool IsRequired;
        public Action<object, object> SetMember;
    }
}
