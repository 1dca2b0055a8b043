using System;

namespace Slots.Common.Scene.Resources.Slot
{
    /// <summary>Names the scene resource, in the machine's own content, that a slot control is built from.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SlotResourceAttribute : SceneResourceAttribute
    {
        public SlotResourceAttribute(string rootResourceName) : base(rootResourceName)
        {
        }
    }
}
