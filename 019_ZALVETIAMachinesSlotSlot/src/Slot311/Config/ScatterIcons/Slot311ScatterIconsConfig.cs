namespace ZALVETIA.Machines.Slot.Slot.Slot311.Config.ScatterIcons
{
    /// <summary>Slot311's scatter icons' section of its config (nothing in the build reads a member of it).</summary>
    public class Slot311ScatterIconsConfig
    {
    }
}
