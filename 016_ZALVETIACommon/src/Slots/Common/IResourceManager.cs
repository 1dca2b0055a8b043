namespace Slots.Common
{
    /// <summary>
    /// The lobby's resource manager, handed to the screen factories (no member of it is called yet).
    /// </summary>
    public interface IResourceManager
    {
    }
}
