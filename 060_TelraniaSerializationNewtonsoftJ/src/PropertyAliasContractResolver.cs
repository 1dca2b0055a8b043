/*
 * Lets Json.NET write and read a property or field under the name given by PropertyAliasAttribute,
 * by renaming the JsonProperty that the default resolver has already built.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Telrania.Serialization.Attributes;

namespace Telrania.Serialization.NewtonsoftJson
{
    /// <summary>
    /// Writes and reads a property marked with PropertyAliasAttribute under its alias.
    /// </summary>
    internal class PropertyAliasContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            // Members without the attribute keep the name that DefaultContractResolver chose.
            PropertyAliasAttribute alias = member.GetCustomAttribute<PropertyAliasAttribute>();
            if (alias != null)
            {
                property.PropertyName = alias.Alias;
            }

            return property;
        }
    }
}
