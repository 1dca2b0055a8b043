/*
 * Adds no members and overrides nothing, so every step of the recovery is the base 409
 * processor's. The constructor's only job is to forward its thirteen dependencies. Because
 * startModel is typed to Slot409MaasStartGameModel, the recovery reads the start answer through
 * 409's model, whichever machine uses this class.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins.Processors;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot430.Module
{
    /// <summary>
    /// Slot430's regular re-spins resumed as the game starts (its re-spins module
    /// hands it only its kind): 409's regular recovery, on the start's answer alone (its re-spins' grid, panel, counter
    /// and sticky icons).
    /// </summary>
    internal class Slot430RegularRecoveryReSpinsProcessor : Slot409RegularRecoveryReSpinsProcessor
    {
        /// <summary>
        /// Every argument reaches the base unchanged and in the order it arrives. The body stores
        /// nothing itself, so a new dependency has to be added to the base call as well. Otherwise
        /// the base never receives it.
        /// </summary>
        public Slot430RegularRecoveryReSpinsProcessor(string reSpinsType,
            Slot409RegularRsInternalProcessor regularRsInternalProcessor,
            Slot409RegularRsIconSetter iconsSetter,
            IResponseProvider<Slot409MaasStartGameModel> startModel,
            Slot409ReSpinsCounter spinsCounter,
            Slot409ReSpinsPanelController reSpinsPanelController,
            Slot409SwitcherConfig switcherConfig,
            IMultiModeSlotSwitcher multiModeSlotSwitcher,
            ISpinStopFooter footer,
            Slot409BowlController bowlController,
            FooterWinAmountController winAmountController,
            IEventAggregator eventAggregator,
            IActiveJackpotPanelController jackpotPanel)
            : base(reSpinsType, regularRsInternalProcessor, iconsSetter, startModel, spinsCounter, reSpinsPanelController, switcherConfig,
                multiModeSlotSwitcher, footer, bowlController, winAmountController, eventAggregator, jackpotPanel)
        {
        }
    }
}
