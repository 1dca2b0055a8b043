/*
 * Declares a sealed attribute with no members, applicable once per class, struct, method, field or
 * property, and inherited.
 */
namespace System.Runtime.CompilerServices
{
    using System;

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    sealed class IsReadOnlyAttribute : Attribute
    { }
}
