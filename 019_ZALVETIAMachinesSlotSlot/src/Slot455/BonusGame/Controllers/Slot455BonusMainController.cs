/*
 * Runs the bonus game as a modal popup and finishes when the game reports its result. OnRun awaits
 * PlayBonusAsync. That method builds and starts a Slot455GameController behind a spinner overlay,
 * shows the controller's Screen on the current stage and then awaits the controller's Result. A
 * Force_Exit result, or any exception on the way, ends in a SlotCanceled message instead of
 * Complete. The game controller is kept in a field so that OnDispose can remove it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.ExternalBonusGame;
using ZALVETIA.Common.UserInterface;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Overlay;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using Evtero;
using Slots.Common;
using Slots.Common.Controllers;
using Slots.Common.ExternalBonus;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.BonusGame.Controllers
{
	public class Slot455BonusMainController : ControllerWithResultBase
	{
		private readonly IControllerFactory _controllerFactory;
		private readonly ILoadingOverlayController _overlayController;
		private readonly IStageHolder _stageHolder;
		private readonly IEventAggregator _eventAggregator;
		
		private Slot455GameController _bonusGameController;

		public Slot455BonusMainController(ILoadingOverlayController overlayController, IControllerFactory controllerFactory, IStageHolder stageHolder, IEventAggregator eventAggregator)
		{
			_overlayController = overlayController;
			_controllerFactory = controllerFactory;
			_stageHolder = stageHolder;
			_eventAggregator = eventAggregator;
		}

		/// <summary>
		/// The method is async void because it overrides a void hook, so exceptions must be caught
		/// here; they cannot reach a caller.
		/// </summary>
		protected override async void OnRun()
		{
            try
            {
				await PlayBonusAsync(DisposeToken);
            }
			catch (Exception)
			{
				// Every failure, including the OperationCanceledException thrown for Force_Exit,
				// ends here, and Complete is never called on this path.
				_eventAggregator.SendMessage<SlotCanceled>();
			}
		}

		private async Task PlayBonusAsync(CancellationToken token)
		{
			// The overlay is disposed once the controller is built and started, which happens
			// before the popup is shown.
			using (_overlayController.ShowGlobalOverlay(null, OverlaySettings.SpinnerOverlay))
			{
				_bonusGameController = await CreateControllerAsync();
				_bonusGameController.Start();
			}

			// The popup's own result is discarded, and the outcome is taken from the controller's
			// Result.
			await ShowModalPopupInternal(_bonusGameController.Screen, token);

			ExternalBonusGameResult resultScreen = await _bonusGameController.Result;
			if (resultScreen == ExternalBonusGameResult.Force_Exit)
			{
				throw new OperationCanceledException();
			}

            Complete(Unit.Nothing);
		}

		private async Task<T> ShowModalPopupInternal<T>(IContentViewWithResult<T> popup, CancellationToken token) where T : ExternalBonusGameScreenResult
		{
			IViewContext screen = _stageHolder.CurrentStage.Screen;
			// If showing the popup is canceled, the method returns default(T) and swallows the
			// exception, so PlayBonusAsync still goes on to await the game result.
			T screenResult = default(T);
			try
			{
				screenResult = await screen.ShowModalPopupV3Async(popup, token);
			}
			catch (OperationCanceledException)
			{
			}

			return screenResult;
		}

		private async Task<Slot455GameController> CreateControllerAsync()
		{
			return await _controllerFactory.CreateEx<Slot455GameController>(null).BuildAsync();
		}

		protected override Task OnInitializeAsync()
		{
			return Task.CompletedTask;
		}

		protected override void OnStop()
		{
		}

		protected override void OnDispose()
		{
			// Removes the game controller built in PlayBonusAsync when this controller is
			// disposed.
			RemoveController(_bonusGameController, true);
		}
	}
}
