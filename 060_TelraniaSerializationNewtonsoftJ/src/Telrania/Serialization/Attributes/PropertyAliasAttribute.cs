using System;

namespace Telrania.Serialization.Attributes
{
    /// <summary>
    /// Names the key a property is written and read under, whatever the property is called.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PropertyAliasAttribute : Attribute
    {
        public PropertyAliasAttribute(string alias)
        {
            Alias = alias;
        }

        public string Alias { get; }
    }
}
