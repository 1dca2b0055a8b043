/*
 * Reuses the Slot125 jackpot component and changes only its cell properties, giving cell '1' an
 * extra shift.
 */
#region Using Directives

using ZALVETIA.Machines.Slot.Slot.Slot125.Jackpot;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;
using JetBrains.Annotations;
using Slots.Common.ShiftedCounter;

#endregion

namespace ZALVETIA.Machines.Slot.Slot.Slot142
{
    internal class Slot142JackpotComponent : Slot125JackpotComponent
    {
        #region Constructors

        public Slot142JackpotComponent(int jackpotsCount, [NotNull] IJackpotConfig slotConfig) : base(jackpotsCount, slotConfig)
        {
        }

        #endregion

        protected override CellPropsProvider GetCellPropsProvider()
        {
            // Gets the base provider first, then chains a shift of 0.15 for cell '1' onto its
            // result.
            return base.GetCellPropsProvider().WithCellShift('1', 0.15f);
        }
    }
}
