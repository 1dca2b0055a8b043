using System;
using Slots.Common;
using Slots.Common.FeatureChecker;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.SlotUi.Footer;
using ZALVETIA.Machines.Shared.Slot.Events;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Slot.Footer
{
    /// <summary>
    /// The MAAS machines' footer: the game state machine's footer whose own footer (a TFooter, made with the auto-spin
    /// flag, the event aggregator, the facelift checker, the free spins' total win and the win box's texts) shows the
    /// win box's text while nothing is won. As a popup closes in free spins it shows their total win; as the player's
    /// level rises it shows the bet again.
    /// </summary>
    public class DefaultFooterWithGameStateMachineWithText<TFooter> : FooterWithGameStateMachine<TFooter>,
        IListener<SlotEvents.PopupIsClosed>, IListener<LevelUpEvent>
        where TFooter : SpinStopFooter
    {
        protected readonly IFooterFreeSpinsTotalWinController _footerFreeSpinsTotalWinController;
        protected readonly string _winBoxText;
        protected readonly string _noWinBoxText;

        public DefaultFooterWithGameStateMachineWithText(
            IEventAggregator eventAggregator,
            IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController,
            IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IGameSession gameSession,
            IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper,
            IGraphicsSlotParams slotParams,
            string winBoxText = "Good  Luck  !",
            string noWinBoxText = "")
            : base(eventAggregator, controlFactory, faceliftFeatureChecker, gameSession, featuresChecker, skinableUnitKeeper, slotParams)
        {
            _footerFreeSpinsTotalWinController = footerFreeSpinsTotalWinController;
            _winBoxText = winBoxText;
            _noWinBoxText = noWinBoxText;
        }

        /// <summary>Whether the slot offers auto spins, as the machines' footers take it.</summary>
        protected new bool IsAutoSpinsEnabled => base.IsAutoSpinsEnabled();

        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            return PostConstructionFactory.Create(
                () => (TFooter)Activator.CreateInstance(typeof(TFooter), IsAutoSpinsEnabled, _eventAggregator, _faceliftFeatureChecker,
                    _footerFreeSpinsTotalWinController, _winBoxText, _noWinBoxText),
                footerScene);
        }

        public virtual void Handle(SlotEvents.PopupIsClosed message)
        {
            if (_footer.IsFreeSpins)
            {
                _footer.SetWin(_footerFreeSpinsTotalWinController.CurrentTotalWin);
            }
        }

        public virtual void Handle(LevelUpEvent message)
        {
            var betManager = MachineEnvironment.BetManager;
            if (betManager != null)
            {
                _footer.SetBet(betManager.FeatureValue);
                _footer.SetTotalBet(betManager.TotalFeatureValue);
            }
        }
    }
}
