using ZALVETIA.Machines.Slot.Slot.Slot137;

namespace ZALVETIA.Machines.Slot.Slot.Slot107
{
    /// <summary>
    /// The 3x3 animation engine (engine 3) laid over the three single-row engines: on a win it is given the spin's
    /// view and shown, as machine 137's (and 178's) anim reel engine does over its regular engine (107's
    /// builder and spin animations enable and disable it around their win lines).
    /// </summary>
    internal class CheeseBurgerAnimReelEngineComponent : Slot137AnimReelEngineComponent
    {
        public CheeseBurgerAnimReelEngineComponent()
            : base(CheeseBurgerHelper.ANIM_ENGINE_INDEX)
        {
        }
    }
}
