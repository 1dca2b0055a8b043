namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot73 game components: the default set (its reels game adds nothing to the base engine).
    /// </summary>
    public class Slot73Builder : CommonComponentsBuilder
    {
    }
}
