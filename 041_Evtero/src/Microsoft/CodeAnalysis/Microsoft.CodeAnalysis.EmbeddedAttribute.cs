/*
 * Declares an empty, sealed attribute type visible only inside its own assembly.
 */
namespace Microsoft.CodeAnalysis
{
    [global::System.Runtime.CompilerServices.CompilerGenerated]
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
