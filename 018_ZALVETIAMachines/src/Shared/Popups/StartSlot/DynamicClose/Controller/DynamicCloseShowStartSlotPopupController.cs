using System;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.StagesBase;
using ZALVETIA.Common.UI.UserInterface.Popups.StartSlot.V2;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Data;

namespace ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Controller
{
    /// <summary>
    /// The start popup as DynamicCloseStartSlotPopupModule registers it and the machines' modules
    /// load it, closed by the structure the machine chooses: with InfinityTransitions at its transitions' end; with the slot's
    /// sounds and the game's essential data, which are in by the slot's start, at its animation's end or on the time out.
    /// A machine that registers no validator shows none.
    /// </summary>
    public class DynamicCloseShowStartSlotPopupController : ShowStartSlotPopupController
    {
        private readonly StartSlotClosingStructureType _closingStructureType;

        public DynamicCloseShowStartSlotPopupController(IStageHolder stageHolder, IResponseProvider<SpinResponse> responseProvider,
            StartSlotClosingStructureType closingStructureType, IStartSlotPopupValidator validator = null)
            : base(stageHolder, validator, responseProvider)
        {
            _closingStructureType = closingStructureType;
        }

        /// <summary>How long the popup may stay before it closes (invented: no file names it).</summary>
        protected virtual TimeSpan Timeout => TimeSpan.FromSeconds(5);

        protected override async Task ShowAsync(StartSlotPopup popup, CancellationToken token)
        {
            if (_closingStructureType == StartSlotClosingStructureType.InfinityTransitions)
            {
                await base.ShowAsync(popup, token);
                return;
            }

            using (var closing = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                var shown = base.ShowAsync(popup, closing.Token);
                if (await Task.WhenAny(shown, Task.Delay(Timeout, token)) != shown)
                    closing.Cancel();
                try
                {
                    await shown;
                }
                catch (OperationCanceledException) when (!token.IsCancellationRequested)
                {
                }
            }
        }
    }
}
