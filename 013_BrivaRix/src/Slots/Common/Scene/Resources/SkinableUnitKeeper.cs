namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// The host's keeper of a machine's skinable footer parts; the footers take it and call nothing of it.
    /// </summary>
    public class SkinableUnitKeeper : ISkinableUnitKeeper
    {
    }
}
