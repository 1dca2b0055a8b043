/*
 * Converts objects to and from JSON with Newtonsoft.Json, passing one shared settings object to
 * every call and rewrapping any library exception in a DtoFormatterException that keeps the
 * original as its inner exception.
 */
using System;
using Newtonsoft.Json;

namespace Telrania.Serialization.NewtonsoftJson
{
    public class JsonDtoFormatter : IDtoFormatter
    {
        /// <summary>
        /// Created once and shared by all three methods, so every call uses the same contract
        /// resolver.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new PropertyAliasContractResolver() };

        public string Serialize(object value)
        {
            try
            {
                return JsonConvert.SerializeObject(value, Settings);
            }
            catch (Exception ex)
            {
                throw new DtoFormatterException("Failed to encode", ex);
            }
        
        }

        public T Deserialize<T>(string value)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(value, Settings);
            }
            catch (Exception ex)
            {
                // The message embeds the full input text and the target type, while Serialize
                // reports neither.
                throw new DtoFormatterException($"Failed to deserialize string '{value}' to type {typeof(T)}", ex);
            }
        }

        public object Deserialize(Type type, string value)
        {
            try
            {
                return JsonConvert.DeserializeObject(value, type, Settings);
            }
            catch (Exception ex)
            {
                throw new DtoFormatterException($"Failed to deserialize string '{value}' to type {type}", ex);
            }
        }
    }
}
