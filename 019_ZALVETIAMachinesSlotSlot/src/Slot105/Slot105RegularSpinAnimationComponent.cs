using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;

namespace ZALVETIA.Machines.Slot.Slot.Slot105
{
    /// <summary>
    /// 105's regular spins: once the reels stop on an answer with wild positions, its oil-tower feature
    /// (<see cref="TexasOilSurpriseWildsAmimationBuilder"/>) turns them into wilds before the win lines show.
    /// </summary>
    internal class Slot105RegularSpinAnimationComponent : RegularSpinAnimationComponent
    {
        private TexasOilSurpriseWildsAmimationBuilder _surpriseWilds;

        public override void Initialize()
        {
            base.Initialize();
            _surpriseWilds = new TexasOilSurpriseWildsAmimationBuilder(LoadContext);
            _surpriseWilds.Initialize(LoadContext.ReelsGame);
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            var stop = base.CreateSlotStopAction(response, spinConfig, soundModel);
            return response.WildPositions == null || response.WildPositions.Count == 0
                ? stop
                // (built once the reels stand: it takes the stopped icons)
                : new SequenceInterval(stop, new GCFriendlyLazyAction(() => _surpriseWilds.BuildAnimation(response)));
        }
    }
}
