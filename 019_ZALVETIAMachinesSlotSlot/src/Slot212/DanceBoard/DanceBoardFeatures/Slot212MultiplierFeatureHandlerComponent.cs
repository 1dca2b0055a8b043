using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components.BoardGame;
using ZALVETIA.Machines.Slot.Components.ReelsEffects;
using Evtero.Actions.Interval;
using Evtero.Fsm;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard.DanceBoardFeatures
{
	/// <summary>
	/// Handles multiplier info feature, should be attached to the dance board state.
	/// This handler also starts the respin state on feature handling and resumes the game state machine.
	/// </summary>
	partial class Slot212MultiplierFeatureHandlerComponent
		: DanceBoardFeatureHandlerComponent, IReelsEffect
	{
		private Slot212MultiplierPopup _popup;

		public Slot212MultiplierFeatureHandlerComponent(params int[] featureIds) : base(featureIds)
		{
		}

		public override void Unsubscribe()
		{
			GameStateMachine.Stop.Entered -= OnStop;
			base.Unsubscribe();
		}

		/// <summary>
		/// Order matters: the handler is removed while the machine resumes into the respin and is
		/// added again after OnStop is hooked.
		/// </summary>
		protected override async Task HandleFeatureAsync(SpinResponse response)
		{
			await CreatePopupAsync();
			StartRespins(1);
			RemoveFeatureHandler();
			GameStateMachine.Resume();
			GameStateMachine.Stop.Entered += OnStop;
			AddFeatureHandler();
		}

		protected override async void RestoreFeature()
		{
			// Add a feature handler to be able to handle the feature again on state restore.
			AddFeatureHandler();
			// The popup is recreated on restore, but the respin start is skipped because the
			// restored state already holds it.
			await CreatePopupAsync();
			RemoveFeatureHandler();
			// The machine has already resumed in state recovery handler.
			GameStateMachine.Stop.Entered += OnStop;
			AddFeatureHandler();
		}

		private async void OnStop()
		{
			// Unhooked first so that only one stop ends the respin.
			GameStateMachine.Stop.Entered -= OnStop;
			MachineEnvironment.EventAggregator.SendMessage<Events.RespinEvents.End>();
			// The result object contains generous amount of the spin's win.
			// Pass it to the base to update the result component's win amount.
			await FinishFeatureAsync(LastResponse.WinAmount);
			RemoveFeatureHandler();
		}

		protected void StartRespins(int reSpinCount)
		{
			// Start respins and add the respins count to the last response.
			MachineEnvironment.EventAggregator.SendMessage<Events.RespinEvents.Start>();
			LastResponse.ReSpinCount = reSpinCount;
		}

		private async Task CreatePopupAsync()
		{
			// The earlier popup is disposed so that repeated handling never leaves two popups
			// alive.
			_popup?.Dispose();
			_popup = await MachineEnvironment.SlotUiControlFactory.CreateAndInitializeAsync<Slot212MultiplierPopup>();
		}

		public AbstractIntervalAction GetEffectAction()
		{
			var wait = new EmptyIntervalAction(0);

			// Do nothing if the feature does not exist.
			if (!LastResponse.IsFeatureExists("WIN_MULTIPLIER")) return wait;

			// The multiplier action is built lazily, so it reads the popup and response when the
			// sequence runs, not when the effect is requested.
			return new SequenceInterval(wait, new LazyAction(GetMultiplierAction));
		}

		public override void Dispose()
		{
			_popup?.Dispose();
			base.Dispose();
		}
	}
}
