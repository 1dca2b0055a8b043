/*
 * Declares an empty marker attribute with no members, visible only inside its own assembly.
 */
namespace Microsoft.CodeAnalysis
{
#pragma warning disable CS0436 // Type conflicts with imported type
    /// <summary>
    /// Allowed on types, constructors, methods, properties, fields and events; not on assemblies,
    /// modules, parameters or return values.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Enum | System.AttributeTargets.Constructor | System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Event | System.AttributeTargets.Interface | System.AttributeTargets.Delegate)]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
#pragma warning restore CS0436 // Type conflicts with imported type
}
