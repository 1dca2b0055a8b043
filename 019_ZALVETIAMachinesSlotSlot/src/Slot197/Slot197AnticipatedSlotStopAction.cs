using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    /// <summary>
    /// The machine's stop of one engine with the landing animators' delays: the first anticipating reel plays the
    /// random voiceover (the start anticipation sound) and shows the lucky reel (its "show" state: invented, as the
    /// lucky animation's).
    /// </summary>
    internal class Slot197AnticipatedSlotStopAction : SequentialAnticipatedSlotStopActionWithLandingAnimation
    {
        private readonly GameComponent _luckyReel;
        private bool _luckyReelShown;

        public Slot197AnticipatedSlotStopAction(int engineIndex, ReelEngine engine, List<List<int>> viewReels,
            ISpinConfig spinConfig, IAnticipationConfig anticipationConfig, IReelSoundModel sounds,
            IReelAnimationActivator anticipatorActivator, IList<ILandingAnimator> landingAnimators, bool isUseAnticipation,
            ISoundPlayerWrapper voiceover, GameComponent luckyReel)
            : base(engineIndex, engine, viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator, landingAnimators,
                isUseAnticipation, voiceover)
        {
            _luckyReel = luckyReel;
        }

        protected override AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {
            var stop = base.CreateReelStopAction(reel, parameters);
            if (!parameters.ShowAnticipator || _luckyReelShown)
            {
                return stop;
            }

            _luckyReelShown = true;
            return new SequenceInterval(new FuncIntervalAction(() => _luckyReel.PostStateMachineEvent("show")), stop);
        }
    }
}
