/*
 * Defines an attribute for modules only, applied at most once and not inherited, that stores one
 * integer Version.
 */
namespace System.Runtime.CompilerServices;

using System;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class RefSafetyRulesAttribute : Attribute
{
    public readonly int Version;

    public RefSafetyRulesAttribute(int a)
    {
        Version = a;
    }
}
