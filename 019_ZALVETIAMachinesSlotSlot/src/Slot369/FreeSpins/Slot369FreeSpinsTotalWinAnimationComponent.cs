/*
 * Keeps the footer's free-spins total win in step with the spin flow. When general free spins
 * start, the response's free-spins amount is written into the footer's total-win text and the
 * free-spins texts are shown; when they stop, those texts are hidden. Each response entering the
 * MakeRequest state refreshes FreeSpinsAmount, and Run animates the footer total win up to that
 * stored amount. Initialize has to run before Run or Unsubscribe, because it picks the state
 * provider that the handlers and Run use.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using Evtero.Ext;
using Evtero.Utils;
using Slots.Common.Scene.Resources;
using Slots.Common.StagesBase;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins
{
	public class Slot369FreeSpinsTotalWinAnimationComponent : SlotComponent
	{
		private readonly IStageHolder _stageHolder;
		protected readonly IFooterWithTotalWin _footer;
		private readonly IFaceliftFeatureChecker _faceliftFeatureChecker;
		private SlotStateProvider _slotState;
		private readonly IFooterWinAmountController _totalWinController;

		public bool EnableSpinOnMaxBetPressed => !_faceliftFeatureChecker.FaceliftEnabled();

		public double FreeSpinsAmount { set; get; } = 0;

		public Slot369FreeSpinsTotalWinAnimationComponent(IStageHolder stageHolder, IFooterWithTotalWin footer, IFaceliftFeatureChecker faceliftFeatureChecker, SlotStateProvider slotState, IFooterWinAmountController totalWinController)
		{
			_stageHolder = stageHolder;
			_footer = footer;
			_faceliftFeatureChecker = faceliftFeatureChecker;
			_slotState = slotState;
			_totalWinController = totalWinController;
		}

		public override void Initialize()
		{
			base.Initialize();

			// The state provider passed to the constructor is replaced here by
			// MachineEnvironment.SlotState, so subscriptions, Unsubscribe and Run all use the
			// environment's instance.
			_slotState = MachineEnvironment.SlotState;
			_slotState.StartGeneralFreeSpins += OnStartGeneralFreeSpins;
			_slotState.StopGeneralFreeSpins += OnStopGeneralFreeSpins;
			GameStateMachine.MakeRequest.ParamedEntered += MakeRequestOnParamedEntered;
		}

		public override void Unsubscribe()
		{
			_slotState.StartGeneralFreeSpins -= OnStartGeneralFreeSpins;
			_slotState.StopGeneralFreeSpins -= OnStopGeneralFreeSpins;

			// Only the state machine is null-checked; _slotState is detached without a check.
			if (GameStateMachine != null)
			{
				GameStateMachine.MakeRequest.ParamedEntered -= MakeRequestOnParamedEntered;
			}

			base.Unsubscribe();
		}

		private void MakeRequestOnParamedEntered(SpinResponse current, SpinResponse previous)
		{
			if (current != null)
			{
				// A null response leaves the previous amount in place, so Run uses the last
				// non-null value.
				FreeSpinsAmount = current.FreeSpinsAmount;
			}
		}

		private void OnStopGeneralFreeSpins(SpinResponse spinResponse)
		{
			// This handler accepts a null footer, while OnStartGeneralFreeSpins uses _footer
			// without a check.
			if (_footer != null)
			{
				_footer.SetActiveFreeSpinsTexts(false);
			}
		}

		protected virtual void OnStartGeneralFreeSpins(SpinResponse spinResponse)
		{
			if (spinResponse != null)
			{
				_footer.TotalWinText.TextRenderer.Text = spinResponse.FreeSpinsAmount.ToCommaSeparatedString();
				_footer.SetActiveFreeSpinsTexts(true);
			}
		}

		public void Run(Awaiter<bool> awaiter)
		{
			if (_slotState.IsRegularFreespins)
			{
				var last = LastResponse;

				// The animation runs only during regular free spins and only when the last spin
				// won or carries a minimal free-spins win. Otherwise the footer keeps its current
				// value.
				if (last.WinAmount > 0 || last.FreeSpinsMinimalWin > 0)
				{
					var stageCancellationToken = _stageHolder.CurrentStage.StageCancellationToken;

					// The cast drops any fraction, so 1234.9 becomes 1234. The returned task is
					// not awaited, and the awaiter argument is not touched, so Run returns while
					// the count-up runs under the current stage's cancellation token.
					_totalWinController.SetAmountAsync((long)FreeSpinsAmount, 1000, stageCancellationToken);
				}
			}

		}
	}
}
