namespace ZALVETIA.Machines.Slot.Slot.Slot377.Features.FlyingIcons
{
    /// <summary>
    /// The flight of a spin's revealed cash icons: how many of them were revealed (411's cash icons' worker records it
    /// after each reveal, 0 where the spin was cut short).
    /// </summary>
    public class Slot377FlyingCashIconsController
    {
        public int RevealIndexProgress { get; set; }
    }
}
