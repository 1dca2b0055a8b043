using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Core.Http
{
    /// <summary>
    /// Builds "name=value&amp;..." from a dictionary or from an object's public properties and
    /// fields, leaving out nulls. For the query string spaces are escaped as %20; for form data
    /// as "+".
    /// </summary>
    public static class UriQueryBuilder
    {
        public static string Build(object request, bool forRequestPlacement)
        {
            if (request is Dictionary<string, string> dictionary)
            {
                return Build(dictionary, forRequestPlacement);
            }

            var values = new Dictionary<string, string>();
            foreach (var member in request.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = member is PropertyInfo property && property.GetIndexParameters().Length == 0
                    ? property.GetValue(request)
                    : (member as FieldInfo)?.GetValue(request);
                if (value != null)
                {
                    values[member.Name] = value.ToString();
                }
            }

            return Build(values, forRequestPlacement);
        }

        public static string Build(Dictionary<string, string> query, bool forRequestPlacement)
        {
            return string.Join("&", query.Select(kv =>
                UriUtil.Encode(kv.Key, !forRequestPlacement) + "=" + UriUtil.Encode(kv.Value, !forRequestPlacement)));
        }
    }
}
