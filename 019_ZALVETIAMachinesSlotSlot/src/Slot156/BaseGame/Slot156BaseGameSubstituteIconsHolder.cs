namespace ZALVETIA.Machines.Slot.Slot.Slot156.BaseGame
{
    /// <summary>
    /// The base game's substitute icons that its progress panel is given; nothing in the machine asks it for any yet.
    /// </summary>
    internal class Slot156BaseGameSubstituteIconsHolder
    {
    }
}
