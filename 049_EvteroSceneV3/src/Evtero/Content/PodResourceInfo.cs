/*
 * Resource description that also carries POD builder flags, so one file loaded with two flag sets
 * counts as two resources.
 */
namespace Evtero.Content
{
    using System;

    public class PodResourceInfo : ResourceInfo
    {
        #region Fields

        public readonly PodBuilderFlags Flags;

        #endregion

        #region Constructors

        public PodResourceInfo(Type type, string name, PodBuilderFlags flags)
            : base(type, name) { this.Flags = flags; }

        #endregion

        #region Public Methods and Operators

        public override bool Equals(ResourceInfo other)
        {
            var podResourceInfo = other as PodResourceInfo;
            // A plain ResourceInfo never matches; the flags must agree before the base comparison
            // is run.
            return podResourceInfo != null && this.Flags == podResourceInfo.Flags && base.Equals(other);
        }

        #endregion
    }
}
