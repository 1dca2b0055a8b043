using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.Common
{
    /// <summary>
    /// The free spins' start popup, or the re-trigger's where the spin won more free spins during them (the machine's
    /// "IsFreeSpinsReTrigger" condition).
    /// </summary>
    public class FreeSpinsStartReTriggerPopupControllerDecorator : IFreeSpinStartPopupController
    {
        private readonly IConditionProvider _conditionProvider;
        private readonly IFreeSpinReTriggerPopupController _reTrigger;
        private readonly IFreeSpinStartPopupController _start;

        public FreeSpinsStartReTriggerPopupControllerDecorator(IConditionProvider conditionProvider, IFreeSpinReTriggerPopupController reTrigger,
            IFreeSpinStartPopupController start)
        {
            _conditionProvider = conditionProvider;
            _reTrigger = reTrigger;
            _start = start;
        }

        public Task ShowPopupAsync(CancellationToken token) =>
            _conditionProvider.GetCondition<ICondition>("IsFreeSpinsReTrigger").IsSatisfied() ? _reTrigger.ShowPopupAsync(token) : _start.ShowPopupAsync(token);
    }
}
