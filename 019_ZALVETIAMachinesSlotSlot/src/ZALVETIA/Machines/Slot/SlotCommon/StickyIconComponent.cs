using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The icons the server keeps on the reels (a spin's restored icons) stay on their cells over the spinning reels:
    /// each is drawn sticky as the reels stop on it, and as the slot opens in a spin that keeps some; all go when
    /// the spin that keeps none stops.
    /// </summary>
    public class StickyIconComponent : EnvironmentComponent
    {
        public override void Subscribe()
        {
            GameStateMachine.InitGame.Exited += ShowRestoredIcons;
            GameStateMachine.Stop.ParamedEntered += OnStopped;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine == null)
            {
                return;
            }
            GameStateMachine.InitGame.Exited -= ShowRestoredIcons;
            GameStateMachine.Stop.ParamedEntered -= OnStopped;
        }

        private void OnStopped(SpinResponse current, SpinResponse previous)
        {
            ShowStickyIcons();
        }

        /// <summary>The sticky icons of the last spin result in place of those before.</summary>
        protected virtual void ShowStickyIcons()
        {
            MachineEnvironment.ReelEngine?.EntitiesEngine.RemoveAllStickyIconEntities();
            ShowRestoredIcons();
        }

        /// <summary>The last spin result's sticky icons (as the slot opens: beside those that the machine's own recovery drew).</summary>
        private void ShowRestoredIcons()
        {
            var reelEngine = MachineEnvironment.ReelEngine;
            if (reelEngine == null)
            {
                return;
            }
            foreach (var icon in SpinResult?.FindRestoredIcons() ?? new List<IconIndex>())
            {
                reelEngine.CreateStickyWildIconEntity(icon.Reel, icon.Line, icon.DrawableIndex);
            }
        }
    }
}
