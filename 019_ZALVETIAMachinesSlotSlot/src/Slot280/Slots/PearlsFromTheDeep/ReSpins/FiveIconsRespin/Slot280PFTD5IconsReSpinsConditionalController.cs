/*
 * Ties the five-icon re-spin handling to one game mode. The class hands the general re-spin
 * controller, the five-icon re-spin controller and a condition provider to its base class, and
 * adds only the mode check required by the slot re-spins controller interface.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot280.ReSpins.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.Slots.PearlsFromTheDeep.ReSpins.FiveIconsRespin
{
    /// <summary>
    /// Slot280PFTD5IconsReSpinsConditionalController.
    /// Implements feature of controlling ReSpins with five icons.
    /// </summary>
    class Slot280PFTD5IconsReSpinsConditionalController : Slot280PFTD5IconsReSpinsBaseConditionalController
                                                        , ISlot280ReSpinsSlotController
    {
        #region ISlot280ReSpinsController

        /// <summary>
        /// Returns true only for ReSpinsMode2; any other Slot280GameMode value yields false.
        /// </summary>
        public bool IsModeSupported(Slot280GameMode mode)
        {
            return mode == Slot280GameMode.ReSpinsMode2;
        }

        #endregion ISlot280ReSpinsController

        #region .ctor

        /// <summary>
        /// The constructor has no body; all three dependencies go to the base constructor
        /// unchanged.
        /// </summary>
        public Slot280PFTD5IconsReSpinsConditionalController(Slot280PFTDReSpinsController reSpinsController,
                                                             Slot280PFTD5IconsReSpinsController fiveIconsReSpinsController,
                                                             IConditionProvider conditionProvider)
            : base(reSpinsController, fiveIconsReSpinsController, conditionProvider)
        {
        }

        #endregion .ctor
    }
}
