using System;
using Slots.Common;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// The total-win footer of slots whose bet changes go through a request: a bet button asks for the change
    /// (BetChangeRequested) and the bet changes only once it is allowed (ChangeBet), the last click being the one kept.
    /// </summary>
    public class FooterWithChangeBetRequest : FooterWithTotalWinWithoutLines
    {
        private readonly IFaceliftFeatureChecker _faceliftFeatureChecker;
        private Action _pendingChange;

        public FooterWithChangeBetRequest(Func<bool> isAutoSpinEnabled, IEventAggregator eventAggregator,
            IFaceliftFeatureChecker faceliftFeatureChecker)
            : base(isAutoSpinEnabled, eventAggregator)
        {
            _faceliftFeatureChecker = faceliftFeatureChecker;
        }

        /// <summary>Raised when a bet button asks for a change.</summary>
        public event Action BetChangeRequested;

        /// <summary>Applies the asked change when it is allowed, and forgets it either way.</summary>
        public void ChangeBet(bool allowed)
        {
            var change = _pendingChange;
            _pendingChange = null;
            if (allowed)
            {
                change?.Invoke();
            }
        }

        protected override void OnIncreaseClicked() => Request(base.OnIncreaseClicked);

        protected override void OnDecreaseClicked() => Request(base.OnDecreaseClicked);

        protected override void OnBetIncreaseMaxPressed() => Request(base.OnBetIncreaseMaxPressed);

        protected override void OnBetDecreasedMaxPressed() => Request(base.OnBetDecreasedMaxPressed);

        private void Request(Action change)
        {
            _pendingChange = change;
            BetChangeRequested?.Invoke();
        }
    }
}
