namespace Slots.Common.NetworkV2.Json
{
    /// <summary>
    /// Turns objects into JSON text and back.
    /// </summary>
    public interface IJsonFormatter
    {
        string Serialize(object data);

        T Deserialize<T>(string jsonString);
    }
}
