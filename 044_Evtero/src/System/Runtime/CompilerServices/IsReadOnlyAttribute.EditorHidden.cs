#pragma warning disable CheckNamespace // Namespace does not correspond to file location, must match 'RootNamespace'

// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices
{
    using System.ComponentModel;

    /// <summary>
    /// Reserved to be used by the compiler for tracking metadata.
    /// This class should not be used by developers in source code.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    sealed class IsReadOnlyAttribute : Attribute { }
}
#pragma warning restore CheckNamespace // Namespace does not correspond to file location, must match 'RootNamespace'
