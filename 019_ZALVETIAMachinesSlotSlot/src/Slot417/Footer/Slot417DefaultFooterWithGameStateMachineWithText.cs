using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot455.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Footer
{
    /// <summary>
    /// The footer of the MAAS machines that name it (417, 442): the game state machine's footer with the win box's
    /// texts whose bet shown again waits for Idle, under this name (455's footer is the same one).
    /// </summary>
    public class Slot417DefaultFooterWithGameStateMachineWithText<TFooter> : Slot455DefaultFooterWithGameStateMachineWithText<TFooter>
        where TFooter : SpinStopFooter
    {
        public Slot417DefaultFooterWithGameStateMachineWithText(IEventAggregator eventAggregator,
            IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController, IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker, IGameSession gameSession, IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper, IGraphicsSlotParams slotParams, IGameStateMachine stateMachine)
            : base(eventAggregator, footerFreeSpinsTotalWinController, controlFactory, faceliftFeatureChecker, gameSession,
                featuresChecker, skinableUnitKeeper, slotParams, stateMachine)
        {
        }
    }
}
