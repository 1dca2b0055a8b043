/*
 * Runs one dance board turn. ProcessAsync shows the steps left to the nearest featured point and
 * the dice area and button, then waits on a completion source that the click handler resolves. The
 * click requests a scatter result, drops the dice, highlights the path, moves the character, marks
 * upgrades, plays the win, stores the new position in the chip model and resolves with the feature
 * to start. Token cancellation cancels the task, and other service errors fault it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.ServiceFacade;
using ZALVETIA.Machines.Slot.Components.BoardGame;
using ZALVETIA.Machines.Slot.Components.BoardGame.TurnProcessor;
using ZALVETIA.Machines.Slot.Scatter;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard
{
	public class Slot212DanceBoardTurnProcessor
		: IDanceBoardTurnProcessor<int>, IDisposable
	{
		private readonly IMachineServiceFacade _serviceFacade;
		private readonly ScatterRequestParamsBuilder _paramsBuilder;
		private readonly IDanceBoardMapController _map;
		private readonly IDanceBoardCharacterController _character;
		private readonly IDanceBoardDiceArea<ISlot212Dice> _diceArea;
		private readonly IDanceBoardConfig _config;
		private readonly ISlot212DiceButton _diceButton;
		private readonly ChipItem _charModel;
		private readonly CancellationToken _token;

		/// <summary>
		/// A completion source can complete only once, so each processor serves a single turn.
		/// </summary>
		private readonly TaskCompletionSource<int> _turnCts;
		private CancellationTokenRegistration _cancelRegistration;

		public Slot212DanceBoardTurnProcessor(
			IMachineServiceFacade serviceFacade,
			ScatterRequestParamsBuilder paramsBuilder,
			IDanceBoardMapController map,
			IDanceBoardCharacterController character,
			IDanceBoardDiceArea<ISlot212Dice> diceArea,
			IDanceBoardConfig config,
			ISlot212DiceButton diceButton,
			ChipItem charModel,
			CancellationToken token)
		{
			_serviceFacade = serviceFacade;
			_paramsBuilder = paramsBuilder;
			_map = map;
			_character = character;
			_diceArea = diceArea;
			_config = config;
			_diceButton = diceButton;
			_charModel = charModel;
			_token = token;
			_turnCts = new TaskCompletionSource<int>();
			// The registration cancels the pending task even while no click has arrived yet.
			_cancelRegistration = token.Register(() => _turnCts.TrySetCanceled());
		}

		public async Task<int> ProcessAsync()
		{
			// Find nearest featured point and set it as the next feature id.
			var point = _map.GetNextPointByTypes(_character.CurrentPosition.Index, _config.FeaturedFeatureTypes);
			// The steps left are the path length from the character's index to the featured point,
			// for example 3 when the point is three steps ahead.
			_diceArea.SetDiceAreaPointsLeft(_map.GetPathLength(_character.CurrentPosition.Index, point.Index));
			_diceArea.SetNextFeatureId(point.FeatureType.FeatureId);
			await Task.WhenAll(
				_diceArea.ShowDiceAreaAsync(),
				_diceButton.ShowButtonAsync(_charModel.ChipId));
			// The click is subscribed only after both show animations finish, so earlier clicks
			// are not handled.
			_diceButton.ButtonClicked += OnDiceButtonClicked;

			return await _turnCts.Task;
		}

		private async void OnDiceButtonClicked()
		{
			// Unsubscribing first limits each turn to one service request.
			_diceButton.ButtonClicked -= OnDiceButtonClicked;
			await _diceButton.HideButtonAsync();

			// Request the service.
			DanceBoardScatterResponse response;
			try
			{
				// Cancellation cancels the turn task; other service failures fault it.
				response = await _serviceFacade.GetScatterAsync<DanceBoardScatterMiniGameMessage, DanceBoardScatterResponse>(_paramsBuilder.Build(_character.Id), _token);
			}
			catch (OperationCanceledException)
			{
				_turnCts.TrySetCanceled();
				return;
			}
			catch (Exception ex)
			{
				_turnCts.TrySetException(ex);
				return;
			}
			
			// The response can arrive after cancellation, and this check stops the board from
			// animating it.
			if (_token.IsCancellationRequested)
			{
				_turnCts.TrySetCanceled();
				return;
			}
			// Choose indexes ScatterInfos. The chosen entry's id is compared below with the
			// landing point's upgraded id.
			var featureId = response.ScatterInfos[response.Choose].Id;

			// Get the nearest destination point by dice steps.
			var nextPosition = _map.GetNextFrom(_character.CurrentPosition.Index, response.CharacterSteps);

			// Drop dice and highlight the portion of path (from current get it index)
			await _diceArea.Dice.DropDiceAsync(_character.Id, response.CharacterSteps);
			// The area is hidden once the dice animation finishes, but the dice stays visible
			// until after the win animation.
			_diceArea.HideDiceArea();
			// The path is highlighted from the starting index, before MoveForwardAsync changes
			// CurrentPosition.
			_map.HighlightPath(_character.CurrentPosition.Index, response.CharacterSteps);

			// Move character by the the amount of steps.
			await _character.MoveForwardAsync(response.CharacterSteps);

			// Check if it's an upgraded point.
			_character.CurrentPosition.IsUpgraded = _character.CurrentPosition.FeatureType.UpgradedFeatureId == featureId;

			// Animate the win.
			await _character.WinAsync();

			// Hide the dice.
			_diceArea.Dice.HideDice();

			// The model is updated only after every animation, using the destination computed
			// before the move.
			_charModel.currentPosition = nextPosition.Index;

			// This second check covers cancellation that happens during the animations.
			if (_token.IsCancellationRequested)
			{
				_turnCts.TrySetCanceled();
				return;
			}
			
			// The turn resolves with response.FeatureIdToStart, not with the scatter id read
			// above.
			_turnCts.SetResult(response.FeatureIdToStart);
		}

		public void Dispose()
		{
			// Releases the token registration and removes the click handler in case the turn never
			// ran to the end.
			_cancelRegistration.Dispose();
			_diceButton.ButtonClicked -= OnDiceButtonClicked;
		}
	}
}
