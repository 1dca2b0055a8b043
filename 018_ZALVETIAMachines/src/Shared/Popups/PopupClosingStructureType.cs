/*
 * Names the ways popups may close. In the re-spins controllers only ButtonClose,
 * AutoCloseWithButton and PopupsHaveExitButtons (the values ClosesByButton lists) let a button end
 * the popup. Every other value waits for the popup's idle.
 */
namespace ZALVETIA.Machines.Shared.Popups
{
    /// <summary>How a feature's popups close (and the structures of popups the machines' modules register by it).</summary>
    public enum PopupClosingStructureType
    {
        /// <summary>
        /// Default is what JackpotPopupModule takes when a module names no structure.
        /// </summary>
        Default,
        NotUsed,
        Simple,
        ButtonClose,
        TouchClose,
        AutoClose,
        AutoDelayClose,
        AutoCloseWithButton,
        Timed,
        ByTime_3000ms,
        ByPopupLogic_Default,
        Trigger,
        Block,
        Around,
        Changed,
        RaiseUp,
        Designated,
        TurboStart,
        ClickBySuperToken,
        ClosingActionsBefore,
        ClosingActionsAfter,
        OnlyMayTouchToSkipPopups,
        OnlySpinPanelClick,
        PopupsHaveExitButtons,
        ScatterToScatterComposite,
        ScatterToStopOrFreeSpins,
        SingleStructure,
        SingleThirdPartyProvider,
        StructureWithReferences,
        UseContainerHolder,
        WinOrNoWinDelayed
    }
}
