namespace ZALVETIA.Machines.Slot.Slot.Slot311.Config.MiniGame
{
    /// <summary>Slot311's mini game's section of its config (nothing in the build reads a member of it).</summary>
    public class Slot311MiniGameConfig
    {
    }
}
