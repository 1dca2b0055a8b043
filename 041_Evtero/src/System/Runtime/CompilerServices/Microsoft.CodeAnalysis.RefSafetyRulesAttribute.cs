/*
 * Declares an attribute for modules, applied at most once, that holds one integer version.
 */
namespace System.Runtime.CompilerServices
{
    using System;

    [global::System.AttributeUsageAttribute(global::System.AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    [global::System.Runtime.CompilerServices.CompilerGenerated]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// The field is readonly, so the version set by the constructor never changes.
        /// </summary>
        public readonly int Version;

        public RefSafetyRulesAttribute(int a)
        {
            Version = a;
        }
    }
}
