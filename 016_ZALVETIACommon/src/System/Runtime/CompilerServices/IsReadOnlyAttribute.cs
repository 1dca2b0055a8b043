/*
 * Defines an internal sealed marker attribute that holds no data or behavior.
 */
namespace System.Runtime.CompilerServices;

using System;

internal sealed class IsReadOnlyAttribute : Attribute
{
    public IsReadOnlyAttribute()
    {
    }
}
