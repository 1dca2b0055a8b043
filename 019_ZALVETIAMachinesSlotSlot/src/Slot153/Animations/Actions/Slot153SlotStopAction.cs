using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;

namespace ZALVETIA.Machines.Slot.Slot.Slot153.Animations.Actions
{
    /// <summary>
    /// One engine's stop of machine 153: its reels stop in turn with their anticipation and landings, as the family's
    /// stop has them. Given the landing delays of all the engines (the free spins' engines stopping together), a reel
    /// waits its shared delay instead of its own engine's (reels past those given wait none).
    /// </summary>
    internal class Slot153SlotStopAction : SequentialAnticipatedSlotStopActionWithLandingAnimation
    {
        private readonly int[] _reelDelays;

        public Slot153SlotStopAction(int engineIndex, ReelEngine engine, List<List<int>> viewReels, ISpinConfig spinConfig,
            IAnticipationConfig anticipationConfig, IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator,
            IList<ILandingAnimator> landingAnimators, bool isUseAnticipation, Slot153Config slotConfig,
            ISoundPlayerWrapper startAnticipationSound, int[] reelDelays = null)
            : base(engineIndex, engine, viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator,
                reelDelays == null ? landingAnimators : null, isUseAnticipation, startAnticipationSound)
        {
            _reelDelays = reelDelays;
        }

        protected override AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {
            var action = base.CreateReelStopAction(reel, parameters);
            return _reelDelays != null && reel < _reelDelays.Length && _reelDelays[reel] > 0
                ? new SeriesAction(action, new DelayAction(_reelDelays[reel]))
                : action;
        }
    }
}
