using System;
using System.Globalization;
using Telrania.Serialization;

namespace Messaging.DtoFormatter {
    /// <summary>Provides native dto serialization for some simple types. Bypassing third party dto formatter</summary>
    public class PrimitiveTypeDtoFormatter : IDtoFormatter {
        private readonly IDtoFormatter _defaultFormatter;

        /// <summary>Default ctor</summary>
        /// <param name="defaultFormatter">Specifies what dto formatter should be used if value type is not simple</param>
        public PrimitiveTypeDtoFormatter(IDtoFormatter defaultFormatter) {
            _defaultFormatter = defaultFormatter;
        }

        /// <inheritdoc />
        public string Serialize(object value) {
            return _defaultFormatter.Serialize(value);
        }

        /// <inheritdoc />
        public T Deserialize<T>(string value) {
            // The cast throws InvalidCastException if the returned object is not a T; for nullable
            // or other wrapped primitives the type name differs, so they fall through to the
            // default formatter.
            return (T)Deserialize(typeof(T), value);
        }

        /// <inheritdoc />
        public object Deserialize(Type type, string value) {
            try {
                // Matches on the simple type name only, so any type named like Int32 in another
                // namespace is parsed here too.
                switch (type.Name) {
                    case nameof(Boolean):
                        return bool.Parse(value);
                    case nameof(Int64):
                        return long.Parse(value);
                    case nameof(Int32):
                        return int.Parse(value);
                    case nameof(Int16):
                        return short.Parse(value);
                    case nameof(Double):
                        // Fractions are read in the invariant culture, as the default formatter
                        // writes them, so "1.5" reads the same whatever the thread culture.
                        return double.Parse(value, CultureInfo.InvariantCulture);
                    case nameof(Decimal):
                        return decimal.Parse(value, CultureInfo.InvariantCulture);
                    case nameof(String):
                        // String payloads are returned as-is, with no unquoting by the default
                        // formatter.
                        return value;
                    default:
                        return _defaultFormatter.Deserialize(type, value);
                }
            } catch (Exception e) {
                // Any parse failure, including from the default formatter, is rethrown as
                // DtoFormatterException with the original as inner exception.
                throw new DtoFormatterException(e.Message, e);
            }
        }
    }
}
