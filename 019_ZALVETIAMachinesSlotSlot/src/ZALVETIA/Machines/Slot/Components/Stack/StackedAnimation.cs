using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Components.Stack
{
    /// <summary>
    /// The animation of one stack of the answer (a run of one icon on the reels: its icons' positions, counted reel by
    /// reel, its icon and multiplier), played on the slot scene's placeholder, sized by the reels' icon bounds.
    /// </summary>
    public abstract class StackedAnimation
    {
        protected readonly IResourceFactory _resourceFactory;
        protected readonly GameComponent _placeholder;
        protected readonly Vector2D _iconBounds;

        protected StackedAnimation(IResourceFactory resourceFactory, GameComponent placeholder, Vector2D iconBounds)
        {
            _resourceFactory = resourceFactory;
            _placeholder = placeholder;
            _iconBounds = iconBounds;
        }

        /// <summary>The animation of the stack on a slot of the given rows.</summary>
        public abstract AbstractIntervalAction Play(SuperStack stack, int slotRows);
    }
}
