/*
 * Builds a reflection snapshot of a type: its runtime properties and then its runtime fields go
 * into one array. Each member is paired with its custom attributes, so later code can walk Props
 * once without repeating the reflection calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evtero.Json.Legacy
{
    public class JSONTypeHelper
    {
        public Type Type;
        public KeyValuePair<MemberInfo, Attribute[]>[] Props;

        public JSONTypeHelper(Type type)
        {
            Type = type;
            
            MemberInfo[] members = null;
            var propInfos = new List<MemberInfo>();
            propInfos.AddRange(type.GetRuntimeProperties());
            propInfos.AddRange(type.GetRuntimeFields());
            members = propInfos.ToArray();

            // Props has the same order as members: all properties first, then all fields.
            Props = new KeyValuePair<MemberInfo, Attribute[]>[members.Length];
            for (int i = 0; i < members.Length; i++)
            {
                var member = members[i];
                Props[i] = new KeyValuePair<MemberInfo, Attribute[]>(member, member.GetCustomAttributes().ToArray());
            }
        }
    }
}
