/*
 * Supplies three progress-bar sizes in place of the base calculator's own, while passing both
 * providers straight to the base constructor.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot343.Progress;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    public class Slot376ProgressBarSizeCalculator : Slot343ProgressBarSizeCalculator
    {
        /// <summary>
        /// Each read builds a fresh list, so a caller that changes one still sees 10, 15 and 20 on
        /// the next read.
        /// </summary>
        protected override List<int> Size => new List<int>() { 10, 15, 20 };

        public Slot376ProgressBarSizeCalculator(IBetManagerProvider betManagerProvider, IProgressByBetDataProvider dataProvider) : base(betManagerProvider, dataProvider)
        {
        }
    }
}
