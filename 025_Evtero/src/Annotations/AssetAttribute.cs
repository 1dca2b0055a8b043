using System;

namespace Evtero.Annotations
{
    /// <summary>
    /// Marks a model field that holds a loaded asset (a texture the model's effect samples).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class AssetAttribute : Attribute
    {
    }
}
