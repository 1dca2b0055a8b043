/*
 * Reads attributes as typed values and falls back to a default when parsing fails, including when
 * the attribute is missing and Attribute returns null. Integers are parsed with the current
 * culture. Floats use the invariant culture and allow thousands separators, so "1,234.5" gives
 * 1234.5.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Evtero.Xml
{
  public static class XmlNodeExtensions
  {
    public static IEnumerable<XmlNode> Elements(this IEnumerable<XmlNode> elts, string name)
    {
      return elts.SelectMany(e => e.Elements(name));
    }

    public static int ReadAttributeAsInt32(this XmlNode node,string name, int defaultValue = 0)
    {
      int result;
      if (int.TryParse(node.Attribute(name), out result))
      {
        return result;
      }
      return defaultValue;
    }

    public static float ReadAttributeAsFloat(this XmlNode node, string name, float defaultValue = 0f)
    {
      float result;
      if (float.TryParse(node.Attribute(name), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
      {
        return result;
      }
      return defaultValue;
    }

    public static string ReadAttributeAsString(this XmlNode node, string name)
    {
      return node.Attribute(name);
    }
  }
}
