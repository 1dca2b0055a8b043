using ReelsEngine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>A bonus mini game is to start with these parameters; the awaiter is released (with its result) when it is over.</summary>
        public class OnBonus
        {
            public OnBonus(Awaiter<bool> awaiter, MinigameStartParams startParams)
            {
                Awaiter = awaiter;
                StartParams = startParams;
            }

            public Awaiter<bool> Awaiter { get; }

            public MinigameStartParams StartParams { get; }

            /// <summary>The slot's game, where a bonus that leaves the screen as it is (ClearScreen false) plays (162's over its holder).</summary>
            public Evtero.Components.GameComponent GameScene { get; set; }
        }
    }
}
