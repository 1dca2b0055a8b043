using System;

namespace Telrania.Serialization
{
    /// <summary>
    /// Turns DTOs into text and back; implementations report every failure as
    /// DtoFormatterException.
    /// </summary>
    public interface IDtoFormatter
    {
        string Serialize(object value);

        T Deserialize<T>(string value);

        object Deserialize(Type type, string value);
    }
}
