using System;

namespace Evtero.Annotations
{
    /// <summary>
    /// Marks a model member that holds a loaded asset (a texture, say) rather than a plain setting.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class AssetAttribute : Attribute
    {
    }
}
