/*
 * Total-win animation component for Slot424 that skips the base total-win run during respins and
 * free spins, and shows the free-spin count, or a good-luck message, in the footer when free spins
 * start. Both conditions are fetched by name from the condition provider in the constructor and
 * checked on every Run call.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Footer;
using Evtero.Actions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using Evtero.Ext;
using Evtero.Utils;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Components
{
    internal class Slot424TotalWinAnimationComponentNew : TotalWinAnimationComponentNew
    {
        private readonly ICondition _isRespin;
        private readonly ICondition _isFreeSpins;

        public Slot424TotalWinAnimationComponentNew(
            IFooterWithTotalWin footer,
            IFooterFreeSpinsTotalWinController totalWinController,
            IFaceliftFeatureChecker faceliftFeatureChecker,
            IConditionProvider conditionProvider) : base(footer, totalWinController, faceliftFeatureChecker)
        {
            _isRespin = conditionProvider.GetCondition<ICondition>("IsReSpins");
            _isFreeSpins = conditionProvider.GetCondition<ICondition>("IsAnyFsWithoutStart");
        }

        public override void Initialize()
        {
            base.Initialize();
            // Must come after base.Initialize so that any subscription of
            // SlotStateOnBeforeStopFreeSpins made there is removed and the handler no longer fires
            // for this slot.
            _slotState.BeforeStopFreeSpins -= SlotStateOnBeforeStopFreeSpins;
        }

        protected override void OnStartGeneralFreeSpins(SpinResponse spinResponse)
        {
            // A null response leaves the footer unchanged.
            if (spinResponse != null)
            {
                // A count above zero is shown through ToCommaSeparatedString; zero or a negative
                // count shows the good-luck text instead.
                Footer.TotalWinText.TextRenderer.Text = spinResponse.FreeSpinsAmount > 0
                    ? spinResponse.FreeSpinsAmount.ToCommaSeparatedString()
                    : "Good  Luck  !";
                Footer.SetActiveFreeSpinsTexts(true);
            }
        }

        public override void Run(Awaiter<bool> awaiter)
        {
            // While either condition holds, the base total-win animation is not run at all.
            if (_isRespin.IsSatisfied() || _isFreeSpins.IsSatisfied())
            {
                return;
            }
            base.Run(awaiter);
        }
    }
}
