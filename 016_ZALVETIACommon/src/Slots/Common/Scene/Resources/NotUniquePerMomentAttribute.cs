using System;

namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// A control of which several instances live at one moment: the factory keeps up to
    /// MaxInstances scenes of it instead of one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class NotUniquePerMomentAttribute : Attribute
    {
        public int MaxInstances { get; }

        public NotUniquePerMomentAttribute()
            : this(UniquePerMomentRestriction.Unlimited)
        {
        }

        public NotUniquePerMomentAttribute(int maxInstances)
        {
            MaxInstances = maxInstances;
        }
    }

    /// <summary>
    /// Common instance counts for NotUniquePerMomentAttribute.
    /// </summary>
    public static class UniquePerMomentRestriction
    {
        public const int Unlimited = int.MaxValue;
        public const int Max2 = 2;
    }

    /// <summary>
    /// Instance counts that follow from where a control sits in the hierarchy.
    /// </summary>
    public static class UiControlHierarchyDepth
    {
        /// <summary>
        /// A page of a scroll view: the visible one and its two neighbours.
        /// </summary>
        public const int ScrollPage = 3;
    }
}
