// Stands in for the XLog logging library: the JSON serializer of its log-room target, text as UTF-16 bytes.
using System.Text;
using Newtonsoft.Json;

namespace XLog.NET.Targets.LogRoom
{
    public class JsonFormatter
    {
        public byte[] Serialize(object data)
        {
            return Encoding.Unicode.GetBytes(JsonConvert.SerializeObject(data));
        }

        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
