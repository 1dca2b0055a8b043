/*
 * Runs the Slot451 jackpot wheel as a controller that produces a result. Initialization creates
 * the wheel popup and a facade that drives the wheel inside it. Start shows the popup, spins
 * toward the sector for the icon id in the win model, waits for the stop, plays the win on that
 * sector, then hides and closes the popup. A cancelled stage token skips the remaining steps in
 * either phase. Start still signals completion afterwards.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model.Wheel;
using ZALVETIA.Machines.Slot.Wheel;
using Evtero;
using Slots.Common;
using Slots.Common.Controllers;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Screen;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Wheel
{
	public class Slot451WheelController : ControllerWithResultBase
	{
		private readonly IFramePulse _framePulse;
		private readonly Slot451WheelConfig _wheelConfig;
		private readonly IStageHolder _stageHolder;
		private readonly ISlotUiControlFactory _controlFactory;
		private readonly Slot451WheelWinModel _winModel;
		private Slot451WheelControllerFacade _wheelControllerFacade;
		private Slot451WheelPopup _wheel;

		public Slot451WheelController(IFramePulse framePulse, Slot451WheelConfig wheelConfig, IStageHolder stageHolder,
			Slot451WheelWinModel winModel, ISlotUiControlFactory controlFactory)
		{
			_framePulse = framePulse;
			_wheelConfig = wheelConfig;
			_stageHolder = stageHolder;
			_winModel = winModel;
			_controlFactory = controlFactory;
		}

		protected override async Task OnInitializeAsync()
		{
			try
			{
				var token = _stageHolder.CurrentStage.StageCancellationToken;
				// The popup must exist before the facade is made, because the facade's wheel scene
				// is the popup's wheel object.
				_wheel = await _controlFactory.CreateAndInitializeAsync<Slot451WheelPopup>(token);
				// WheelScene is set in the object initializer, so it is already in place when
				// Initialize runs. The facade's CreateSectors and GetWheelTransform both read it.
				_wheelControllerFacade = new Slot451WheelControllerFacade(_wheelConfig, _framePulse)
				{
					WheelScene = _wheel.WheelObject
				};
				_wheelControllerFacade.Initialize();
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Being async void, callers cannot await this method. Completion is reported only through
		/// Complete, which runs even after cancellation.
		/// </summary>
		protected override async void OnStart()
		{
			try
			{
				base.OnStart();
				var stage = _stageHolder.CurrentStage;
				var token = stage.StageCancellationToken;
				// The modal popup task is not awaited. Its errors go to TrackError, and the method
				// moves on straight to the popup's own show animation.
				stage.Screen.ShowModalSnapshotPopupV3Async(_wheel, token)
					.TrackError($"{nameof(OnStart)}");
				await _wheel.ShowAsync(token);
				_wheelControllerFacade.Start(_winModel.IconId);
				await _wheelControllerFacade.WaitStopAsync();
				// The same icon id picks both the stop sector and the node that plays the win, so
				// both must be present in the config.
				await _wheelControllerFacade.WinSectorAsync(_winModel.IconId, _stageHolder.CurrentStage.StageCancellationToken);
				await _wheel.HideAsync(token);
				_wheel.Close();
			}
			catch (OperationCanceledException)
			{
			}

			Complete(Unit.Nothing);
		}

		protected override void OnStop()
		{
		}

		protected override void OnDispose()
		{
			// Null-conditional calls cover the case where initialization was cancelled before
			// these objects were created.
			_wheelControllerFacade?.Dispose();
			_wheel?.Dispose();
		}
	}
}
