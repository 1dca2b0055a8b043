/*
 * Attribute for assemblies and types that derived classes do not inherit; it declares no members.
 */
namespace Microsoft.CodeAnalysis
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    sealed class EmbeddedAttribute : Attribute
    {
    }
}
