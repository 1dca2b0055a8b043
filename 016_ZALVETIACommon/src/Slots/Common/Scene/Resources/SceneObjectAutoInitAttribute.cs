using System;

namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// Marks a node field that is looked up in the control's scene by its name (the field's name
    /// without the leading underscore) when the control initializes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SceneObjectAutoInitAttribute : Attribute
    {
        /// <summary>
        /// The node id; null takes the field's name.
        /// </summary>
        public string Id { get; }

        public SceneObjectAutoInitAttribute(string id = null)
        {
            Id = id;
        }
    }
}
