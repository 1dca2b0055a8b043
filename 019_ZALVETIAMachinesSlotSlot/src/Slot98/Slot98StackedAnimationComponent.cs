/*
 * Supplies a multiplier stacked animation built from the resource factory, placeholder, icon
 * bounds and scene version. The game and slot size it is given are not used.
 */
using ZALVETIA.Machines.Slot.Components.Stack;
using Evtero;
using Evtero.Components;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot98
{
    internal class Slot98StackedAnimationComponent : StackedAnimationComponent
    {
        protected override StackedAnimation CreateStackedAnimation(Game game, IResourceFactory resourceFactory, GameComponent placeholder, Size slotSize,
            Vector2D iconBounds)
        {
            return new MultiplierStackedAnimation(resourceFactory, placeholder, iconBounds, MachineEnvironment.SlotParams.SceneVersion);
        }
    }
}
