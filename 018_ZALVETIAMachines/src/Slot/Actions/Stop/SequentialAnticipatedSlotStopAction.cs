using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Actions.Stop
{
    /// <summary>
    /// The slot's stop with every reel's stop worked out before the first reel stops (ReelStopParamsList), so that a
    /// machine may order the reels' stops its own way (GetReelsStopAction); by default they stop one after another.
    /// </summary>
    public class SequentialAnticipatedSlotStopAction : SlotStopAction
    {
        public SequentialAnticipatedSlotStopAction(ReelEngine engine, List<List<int>> viewReels, ISpinConfig spinConfig,
            IAnticipationConfig anticipationConfig, IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator)
            : base(engine, viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator)
        {
        }

        /// <summary>Each reel's stop, by reel.</summary>
        protected List<ReelStopParams> ReelStopParamsList { get; private set; }

        protected IReelAnimationActivator AnticipatorActivators => AnticipatorActivator;

        protected override AbstractIntervalAction Build()
        {
            ResetAnticipation();
            ReelStopParamsList = Enumerable.Range(0, Engine.ReelConfig.ReelCount).Select(CollectParams).ToList();
            var actions = new List<AbstractIntervalAction> { GetReelsStopAction() };
            actions.AddRange(CreateSlotStoppedActions());
            return new SeriesAction(actions);
        }

        /// <summary>The reels' stops: each reel's stop sound, then the reels one after another, each followed by its disable action.</summary>
        protected virtual AbstractIntervalAction GetReelsStopAction()
        {
            var actions = new List<AbstractIntervalAction> { new ReelStopSoundAction(Engine, Sounds.GetStopReelSound()) };
            for (var reel = 0; reel < Engine.ReelConfig.ReelCount; reel++)
            {
                actions.Add(CreateReelStopAction(reel, ReelStopParamsList[reel]));
                actions.Add(ReelStopParamsList[reel].DisableAnticipatorAction);
            }
            return new SeriesAction(actions);
        }
    }
}
