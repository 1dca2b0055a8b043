using System;
using System.Collections.Generic;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot125
{
    /// <summary>
    /// The landing of 125's family's flying wilds: the icons land as the base landing plays them, and each one that lands
    /// starts its landing (OnLandingStarted: by default its object flies from the cell to its target). The fly object and
    /// its holder and target are those 174 names for its wild ("slot/fly_wild.object", "fly_wild_icon",
    /// "fly_target_wild_icon"; a reading for the family).
    /// </summary>
    internal class Slot125WildLandingAnimationComponent : BaseLandingAnimationComponent<BaseLandingAnimator>
    {
        protected Slot125FlyingObjectActivatorBase _flyingObjectActivator;

        public Slot125WildLandingAnimationComponent(int engineIndex, bool playLandingAfterStopPressed, params int[] iconsIds)
            : base(engineIndex, playLandingAfterStopPressed, iconsIds)
        {
        }

        public override void Initialize()
        {
            _flyingObjectActivator = new Slot125FlyingObjectActivatorBase(MachineEnvironment.SlotScene, MachineEnvironment.Game,
                MachineEnvironment.ResourceFactory, ((MultiEngineMachineEnvironment)MachineEnvironment).MultiReelEngines.ReelEngines,
                "slot/fly_wild.object", MachineEnvironment.SlotParams.SceneVersion, "fly_wild_icon", "fly_target_wild_icon");
            base.Initialize();
        }

        public override void Deinitialize()
        {
            _flyingObjectActivator?.Stop();
            base.Deinitialize();
        }

        protected override BaseLandingAnimator CreateAnimator(int engineIndex)
        {
            return new WildLandingAnimator(GetReelEngine(engineIndex), engineIndex, MachineEnvironment.GameInfo.gameSubTypeId,
                () => ViewReels, PlayLandingAfterStopPressed, IconsIds, OnLandingStarted);
        }

        /// <summary>An icon landed on the cell: its object flies to the target.</summary>
        protected virtual void OnLandingStarted(int engineIndex, int reelIndex, int lineIndex, int iconId)
        {
            _flyingObjectActivator.StartFlying(engineIndex, reelIndex, lineIndex);
        }

        /// <summary>The base landing, which also tells each icon that lands on a reel that plays its landing.</summary>
        private sealed class WildLandingAnimator : BaseLandingAnimator
        {
            private readonly Action<int, int, int, int> _onLandingStarted;

            public WildLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId, Func<List<List<int>>> viewReelsGetter,
                bool playLandingAfterStopPressed, int[] iconsIds, Action<int, int, int, int> onLandingStarted)
                : base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, iconsIds)
            {
                _onLandingStarted = onLandingStarted;
                ReelEngine.ReelStoped += OnReelStopped;
            }

            public override void Dispose()
            {
                ReelEngine.ReelStoped -= OnReelStopped;
                base.Dispose();
            }

            private void OnReelStopped(int reelIndex)
            {
                // A reel plays its landing when it waits for one (the spin's landings on and one of the icons on it).
                if (GetDelayForReel(EngineIndex, reelIndex) == 0)
                {
                    return;
                }

                var reel = ViewReels[reelIndex];
                for (var line = 0; line < reel.Count; line++)
                {
                    if (IconsIds.Contains(reel[line]))
                    {
                        _onLandingStarted(EngineIndex, reelIndex, line, reel[line]);
                    }
                }
            }
        }
    }
}
