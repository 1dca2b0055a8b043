using Evtero.Utils;
using Slots.Common;
using Slots.Common.Scene.Resources;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using Slots.Common.FeatureChecker;
using Slots.Common.Screen;
using Slots.Common.SlotUi.Footer;
using BetEvents = ZALVETIA.Machines.Slot.Events.BetEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Footer
{
    /// <summary>
    /// The machine's footer: the game state machine's footer with the win box's texts, whose bet shown again on a
    /// bet change or a level up waits for the state machine's Idle (as the other MAAS machines' footers).
    /// </summary>
    public class Slot455DefaultFooterWithGameStateMachineWithText<TFooter> : DefaultFooterWithGameStateMachineWithText<TFooter>
        where TFooter : SpinStopFooter
    {
        private readonly IGameStateMachine _stateMachine;

        public Slot455DefaultFooterWithGameStateMachineWithText(IEventAggregator eventAggregator,
            IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController, IUiControlFactory controlFactory,
            IFaceliftFeatureChecker faceliftFeatureChecker, IGameSession gameSession, IFeaturesChecker featuresChecker,
            ISkinableUnitKeeper skinableUnitKeeper, IGraphicsSlotParams slotParams, IGameStateMachine stateMachine)
            : base(eventAggregator, footerFreeSpinsTotalWinController, controlFactory, faceliftFeatureChecker, gameSession,
                featuresChecker, skinableUnitKeeper, slotParams)
        {
            _stateMachine = stateMachine;
        }

        public override void Handle(BetEvents.BetChanged message)
        {
            if (IsIdle())
                base.Handle(message);
        }

        public override void Handle(ZALVETIA.Machines.Shared.Slot.Events.LevelUpEvent message)
        {
            if (IsIdle())
                base.Handle(message);
        }

        private bool IsIdle() => _stateMachine?.GetActiveState()?.Id == "Idle";
    }

    /// <summary>
    /// The machine's own footer: the total win in free spins (not the lines'), the win box's text while nothing is won.
    /// </summary>
    public class Slot455DefaultFooterWithTotalWinWithoutLinesWithText : FooterWithTotalWinWithoutLines
    {
        private readonly string _winBoxText;
        private readonly string _noWinBoxText;

        public Slot455DefaultFooterWithTotalWinWithoutLinesWithText(bool autoSpinEnabled, IEventAggregator eventAggregator,
            IFaceliftFeatureChecker faceliftFeatureChecker, IFooterFreeSpinsTotalWinController footerFreeSpinsTotalWinController,
            string winBoxText, string noWinBoxText)
            : base(autoSpinEnabled, eventAggregator)
        {
            _winBoxText = winBoxText;
            _noWinBoxText = noWinBoxText;
        }

        public override void ResetWin()
        {
            base.ResetWin();
            SetWinText(_winBoxText);
        }

        public override void SetWin(long win, double freeSpinsWin = 0)
        {
            base.SetWin(win, freeSpinsWin);
            var shown = IsFreeSpins && freeSpinsWin > 0 ? (long)freeSpinsWin : win;
            SetWinText(shown == 0 ? _noWinBoxText : shown.ToCommaSeparatedString());
        }

        private void SetWinText(string text)
        {
            if (SlotFooter?.WinText != null)
                SlotFooter.WinText.TextRenderer.Text = text;
        }
    }

    /// <summary>
    /// Tells the footer what the game state machine does with a spin, as the common sender does, but no win while its
    /// re-spins run (their win is told as they end).
    /// </summary>
    public class Slot455FooterEventSenderComponent : FooterEventSenderComponent
    {
        protected override void SendWinMessage(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
        {
            if (current.ReSpinCount <= 0)
                base.SendWinMessage(current, previous);
        }
    }
}
