/*
 * Attribute readers for XML nodes: a raw string read, and a double read that parses with the
 * invariant culture and falls back to a default.
 */
namespace MinigameEngine.Infrastructure.Executor.Extensions
{
    using System.Globalization;
    using Evtero.Xml;

    public static class XExtensions
    {
        public static string GetAttributeAsString(this XmlNode element, string name)
        {
            var attributeValue = element.Attribute(name);
            return attributeValue;
        }

        public static double GetAttributeAsDouble(this XmlNode element, string name, double defaultValue)
        {
            string attributeValue = element.Attribute(name);
            if (attributeValue == null)
            {
                return defaultValue;
            }
            // "1.5" gives 1.5 whatever the machine culture is. A missing attribute, or text such
            // as "abc", gives defaultValue.
            return double.TryParse(attributeValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }
    }
}
