using System;

namespace Slots.Common.Scene.Resources.Slot
{
    /// <summary>
    /// Names the scene resource, in the machine's downloaded content, that a slot control is built from
    /// (the slot's control factory looks it up in the machine's package first, then in the common ones).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class DynamicSlotResourceAttribute : SlotResourceAttribute
    {
        public DynamicSlotResourceAttribute(string rootResourceName) : base(rootResourceName)
        {
        }
    }
}
