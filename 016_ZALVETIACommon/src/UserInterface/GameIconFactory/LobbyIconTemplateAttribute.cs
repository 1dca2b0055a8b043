using System;
using System.Reflection;

namespace ZALVETIA.Common.UserInterface.GameIconFactory
{
    /// <summary>
    /// Names the template that the icons of a LobbyIconType member are built from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LobbyIconTemplateAttribute : Attribute
    {
        public LobbyIconTemplateAttribute(LobbyIconTemplateType templateType)
        {
            TemplateType = templateType;
        }

        public LobbyIconTemplateType TemplateType { get; }

        /// <summary>
        /// The icon type's template; Default where the member names none.
        /// </summary>
        public static LobbyIconTemplateType GetTemplateType(LobbyIconType iconType)
        {
            return typeof(LobbyIconType).GetField(iconType.ToString())?.GetCustomAttribute<LobbyIconTemplateAttribute>()?.TemplateType
                   ?? LobbyIconTemplateType.Default;
        }
    }
}
