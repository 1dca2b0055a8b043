namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// Keeps the skinable parts of a machine's footer (the spin button's skin); the host that loads the
    /// machine hands it in.
    /// </summary>
    public interface ISkinableUnitKeeper
    {
    }
}
