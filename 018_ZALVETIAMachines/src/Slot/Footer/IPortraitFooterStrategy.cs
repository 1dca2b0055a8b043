namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// How a portrait footer lays out its scene, which a portrait footer is made with (321's footer component hands its
    /// own to its footer); its callers ask nothing of it yet.
    /// </summary>
    public interface IPortraitFooterStrategy
    {
    }
}
