using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Slots.Common.Config
{
    /// <summary>
    /// The configuration the server sends the client for its stage (environment): values named
    /// "section:key", read from the configuration's JSON.
    /// </summary>
    public class DynamicConfig : IDynamicConfig
    {
        private readonly JObject _config;

        public DynamicConfig(JObject config, string stageName)
        {
            _config = config ?? new JObject();
            StageName = stageName;
        }

        public string StageName { get; }

        /// <summary>
        /// The value named; KeyNotFoundException where the configuration has none.
        /// </summary>
        public T GetValue<T>(string name)
        {
            JToken token = Find(name);
            if (token == null)
            {
                throw new KeyNotFoundException($"The configuration has no value '{name}'.");
            }
            return token.ToObject<T>();
        }

        /// <summary>
        /// The value named, or T's default where the configuration has none or it is not a T.
        /// </summary>
        public T GetValueSafe<T>(string name)
        {
            JToken token = Find(name);
            if (token == null)
            {
                return default(T);
            }
            try
            {
                return token.ToObject<T>();
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is Newtonsoft.Json.JsonException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// The time named, read in the format given; null where there is none or it does not parse.
        /// </summary>
        public TimeSpan? TryGetTimeSpan(string name, string format)
        {
            string text = GetValueSafe<string>(name);
            if (text != null && TimeSpan.TryParseExact(text, format, CultureInfo.InvariantCulture, out TimeSpan value))
            {
                return value;
            }
            return null;
        }

        private JToken Find(string name)
        {
            JToken token = _config;
            foreach (string part in name.Split(':'))
            {
                token = (token as JObject)?[part];
                if (token == null || token.Type == JTokenType.Null)
                {
                    return null;
                }
            }
            return token;
        }
    }
}
