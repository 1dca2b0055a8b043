/*
 * Declares a sealed attribute with no members in the Microsoft.CodeAnalysis namespace, usable on
 * classes, structs, enums, interfaces, delegates, constructors, methods, properties, fields and
 * events.
 */
namespace Microsoft.CodeAnalysis
{
    using System;

    [AttributeUsage(AttributeTargets.Class
        | AttributeTargets.Struct
        | AttributeTargets.Enum
        | AttributeTargets.Constructor
        | AttributeTargets.Method
        | AttributeTargets.Property
        | AttributeTargets.Field
        | AttributeTargets.Event
        | AttributeTargets.Interface
        | AttributeTargets.Delegate)]
    sealed class EmbeddedAttribute : Attribute
    { }
}
