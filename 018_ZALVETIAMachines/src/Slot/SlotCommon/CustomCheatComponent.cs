using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// A machine's own cheat area over its reels, for builders that add it in place of the common one: the cheat
    /// area the reels' touch area makes, put into the scene and the environment the same way.
    /// </summary>
    public class CustomCheatComponent : ReelsTouchAreaComponent
    {
    }
}
