using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ZALVETIA.Machines.Slot.Slot.Slot455.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Footer
{
    /// <summary>
    /// The machine's footer: the game state machine's footer with the win box's texts whose
    /// bet shown again waits for Idle, as 455's (450's, 424's, 417's and 442's are the same one).
    /// </summary>
    public class Slot451DefaultFooterWithGameStateMachineWithText<TFooter> : Slot455DefaultFooterWithGameStateMachineWithText<TFooter>
        where TFooter : SpinStopFooter
    {
        public Slot451DefaultFooterWithGameStateMachineWithText(IEventAggregator eventAggregator,
            IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController, IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker, IGameSession gameSession, IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper, IGraphicsSlotParams slotParams, IGameStateMachine stateMachine)
            : base(eventAggregator, footerFreeSpinsTotalWinController, controlFactory, faceliftFeatureChecker, gameSession,
                featuresChecker, skinableUnitKeeper, slotParams, stateMachine)
        {
        }
    }

    /// <summary>
    /// The machine's own footer: the total win in free spins, the win box's text while nothing is won, as 455's footer of
    /// the same form shows them.
    /// </summary>
    public class Slot451DefaultFooterWithTotalWinWithoutLinesWithText : Slot455DefaultFooterWithTotalWinWithoutLinesWithText
    {
        public Slot451DefaultFooterWithTotalWinWithoutLinesWithText(bool autoSpinEnabled, IEventAggregator eventAggregator,
            IFaceliftFeatureChecker faceliftFeatureChecker, IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController,
            string winBoxText, string noWinBoxText)
            : base(autoSpinEnabled, eventAggregator, faceliftFeatureChecker, footerFreeSpinsTotalWinController, winBoxText, noWinBoxText)
        {
        }
    }

    /// <summary>
    /// The footer's events of the machine's spins: the reels' acceleration, deceleration and
    /// stop as the footer's sender tells them; the win not, as its update footer worker tells the footer the spin's win
    /// (or the free spins' total) and credits the balance with it.
    /// </summary>
    public class Slot451FooterEventSenderComponent : FooterEventSenderComponent
    {
        protected override void SendWinMessage(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
        {
        }
    }
}
