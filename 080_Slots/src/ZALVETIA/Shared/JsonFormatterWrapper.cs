/*
 * Adapts a LogRoom JsonFormatter to the IJsonFormatter interface: it turns the formatter's byte
 * output into a string and passes deserialization straight through.
 */
using Slots.Common.NetworkV2.Json;
using XLog.NET.Targets.LogRoom;

namespace ZALVETIA.Shared
{
    public class JsonFormatterWrapper : IJsonFormatter
    {
        private readonly JsonFormatter _jsonFormatter;
        
        public JsonFormatterWrapper(JsonFormatter jsonFormatter)
        {
            _jsonFormatter = jsonFormatter;
        }
        
        public string Serialize(object data)
        {
            byte[] serializedData = _jsonFormatter.Serialize(data);
            // The bytes are decoded as UTF-16 little-endian, which is what Encoding.Unicode means.
            return System.Text.Encoding.Unicode.GetString(serializedData);
        }

        public T Deserialize<T>(string jsonString)
        {
            return _jsonFormatter.Deserialize<T>(jsonString);
        }
    }  
}
