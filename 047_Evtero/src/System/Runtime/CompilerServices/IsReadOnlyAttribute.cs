/*
 * Declares an internal, memberless IsReadOnlyAttribute that editors hide from completion lists.
 */
using System;
using System.ComponentModel;

namespace System.Runtime.CompilerServices
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class IsReadOnlyAttribute : Attribute { }
}
