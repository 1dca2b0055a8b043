/*
 * Holds back the base class's automatic footer win message on the last free spin, and whenever the
 * progressive-by-bet utilities report at least one reel filled with sticky symbols. In those cases
 * the win must be put on the footer by other code. Every other spin goes through the base
 * SendWinMessage unchanged.
 */
using ZALVETIA.Machines.Core.Conditions;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ZALVETIA.Machines.Slot.Slot.Slot321.FeatureBet;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.Footer
{
    internal class Slot321FooterEventSenderComponent : FooterEventSenderComponent
    {
        private readonly Slot321ProgressiveByBetUtils _progressiveByBetUtils;
        
        private readonly ICondition _isLastFreeSpins;

        public Slot321FooterEventSenderComponent(
            Slot321ProgressiveByBetUtils progressiveByBetUtils,
            IConditionProvider conditionProvider)
        {
            _progressiveByBetUtils = progressiveByBetUtils;
            // Looked up by name once at construction, while IsSatisfied is evaluated again on
            // every win message.
            _isLastFreeSpins = conditionProvider.GetCondition<ICondition>("IsLastFreeSpins");
        }
        
        protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
            if (ShouldManuallyUpdateFooter())
                return;

            base.SendWinMessage(current, previous);
        }

        private bool ShouldManuallyUpdateFooter()
        {
            // The condition is checked first, so the sticky reel query only runs when it is not
            // the last free spin.
            return _isLastFreeSpins.IsSatisfied() || _progressiveByBetUtils.GetReelsFullWithSticky().Any();
        }
    }
}
