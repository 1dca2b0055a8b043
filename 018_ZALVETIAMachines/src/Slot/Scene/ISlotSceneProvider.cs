using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Scene
{
    /// <summary>Gives the scene the slot is drawn in (where its parts look up their holders).</summary>
    public interface ISlotSceneProvider
    {
        GameComponent SlotScene { get; }

        /// <summary>The slot's sounds scene (where its parts look up their sound players).</summary>
        GameComponent SoundScene { get; }
    }
}
