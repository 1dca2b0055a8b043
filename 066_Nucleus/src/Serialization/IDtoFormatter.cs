/*
 * Contract for turning objects into strings and back, either by a generic type or by a runtime
 * Type.
 */
using System;

namespace Nucleus.Serialization
{
    public interface IDtoFormatter
    {
        string Serialize(object value);
        T Deserialize<T>(string value);
        object Deserialize(Type type, string value);
    }
}
