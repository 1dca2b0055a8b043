using ZALVETIA.Machines.Slot.Slot.Slot55;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 55 from its classes: the default component set, with the mammoth that shows over the game and
    /// the slot's shake, both on a spin whose answer brings wilds.
    /// </summary>
    public class Slot55Builder : CommonComponentsBuilder
    {
        /// <summary>The mammoth's scene in the machine's package.</summary>
        public const string MammothSceneName = "slot/mammoth.object";

        protected override void BuildAdditionalComponents()
        {
            _components.Add(new MammothComponent(MammothSceneName));
            _components.Add(new ShakeSlotComponent());
        }
    }
}
