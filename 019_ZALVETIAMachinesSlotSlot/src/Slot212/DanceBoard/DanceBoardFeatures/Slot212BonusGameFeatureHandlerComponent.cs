/*
 * Handles a board feature by launching a bonus game, either straight away when the feature is
 * handled or once, when the state machine enters feature recovery after a restore. On restore, the
 * free spin mode and bonus room from the state response are copied into LastResponse and
 * SpinResult, and the spin is marked as a bonus. When the bonus finishes, fresh state is fetched
 * and its free spin, win, respin and feature fields are copied into LastResponse before the
 * feature is finished with zero and its handler removed. A cancelled bonus finishes and removes
 * the handler without fetching state.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.StartBonus;
using ZALVETIA.Machines.Shared.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.BoardGame;
using Evtero;
using Evtero.Fsm;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using static ZALVETIA.Machines.Shared.Utils;
using SpinResult = Slots.Common.API.Model.Machine.SpinResult;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard.DanceBoardFeatures
{
	public class Slot212BonusGameFeatureHandlerComponent
		: StateRequiredDanceBoardFeatureHandlerComponent
		, IListener<Events.SlotEvents.BonusFinished>
		, IListener<Events.SlotEvents.BonusCanceled>
	{
		private readonly IBonusGameLauncher _bonusGameLauncher;

		// Cached game state machine.
		private Slot212GameStateMachine<SpinResponse> _stm;

		public Slot212BonusGameFeatureHandlerComponent(IStateRequestHelper stateRequestHelper,
			IBonusGameLauncher bonusGameLauncher, params int[] featureIds)
			: base(stateRequestHelper, featureIds)
		{
			_bonusGameLauncher = bonusGameLauncher;
		}

		protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
		{
			// The assignment caches the machine, because RestoreFeature subscribes to
			// _stm.FeatureRecovery and _stm is set nowhere else.
			return _stm = MachineEnvironment.GetGameStateMachine<Slot212GameStateMachine<SpinResponse>>();
		}

		protected override Task HandleFeatureAsync(SpinResponse response)
		{
			return _bonusGameLauncher.StartBonusAsync();
		}

		protected override void RestoreFeature()
		{
			// Add a feature handler to be able to handle the feature again on state restore.
			AddFeatureHandler();

			/*
			Fire start bonus once on feature recovery.
			*/
			SubscribeFireOnceEvent(
				e => _stm.FeatureRecovery.Entering += e,
				e => _stm.FeatureRecovery.Entering -= e,
				() => _bonusGameLauncher.StartBonusAsync());
		}

		protected override void ApplyStateResponse(SpinResponse stateResponse)
		{
			LastResponse.freeSpinModeId = stateResponse.freeSpinModeId;
			LastResponse.BonusRoom = stateResponse.BonusRoom;
			// The restored room is written both here and into LastResponse.BonusRoom, so either
			// reader sees the same value.
			SpinResult.bonusChoosenRoom = stateResponse.BonusRoom;
			SpinResult.bonus = true;
		}

		public async void Handle(Events.SlotEvents.BonusFinished message)
		{
			var response = await StateRequestHelper.GetStateAsync();
			// On a null state the feature is neither finished nor its handler removed.
			if (response == null) return;
			LastResponse.freeSpinModeId = response.freeSpinModeId;
			LastResponse.FreeSpins = response.FreeSpins;
			LastResponse.WinAmount = response.WinAmount;
			LastResponse.ReSpinCount = response.ReSpinCount;
			LastResponse.Features = response.Features;
			// Zero is passed as the win, while the state's win amount stays in
			// LastResponse.WinAmount from the copy above.
			await FinishFeatureAsync(0);
			RemoveFeatureHandler();
		}

		public async void Handle(Events.SlotEvents.BonusCanceled message)
		{
			// The cancel path leaves LastResponse as it was, because no state is requested.
			await FinishFeatureAsync(0);
			RemoveFeatureHandler();
		}
	}
}
