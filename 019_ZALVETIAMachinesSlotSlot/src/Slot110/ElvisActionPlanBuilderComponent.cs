/*
 * Sets up this slot's action plan builder and ties the playlist to free spins and autospins.
 * ProcessEnvironment runs the base setup first and then subscribes to slot state events. It builds
 * the big video activator, stack detector and playlist, and stores the new builder in the machine
 * environment. Free spins start and autospins start both call Hold on one HoldAction, and the
 * matching stop events call Release. The HoldAction is created with StartFsBgSound and
 * EndFsBgSound, which switch the playlist between its two modes.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;


namespace ZALVETIA.Machines.Slot.Slot.Slot110
{
	internal class ElvisActionPlanBuilderComponent : BigVideoActionPlanBuilderComponent
	{
		private ElvisPlaylist _playlist;
		private SlotStateProvider _slotState;
		/// <summary>
		/// Created in ProcessEnvironment with the start and end callbacks; free spins and autospins
		/// share it.
		/// </summary>
		HoldAction _soundHoldAction;

		public override void ProcessEnvironment()
		{
			base.ProcessEnvironment();

			_slotState = _context.SlotState;
			_soundHoldAction = new HoldAction(StartFsBgSound, EndFsBgSound);
			_slotState.StartFreeSpins += SlotStateOnStartFreeSpins;
			_slotState.BeforeStopFreeSpins += SlotStateOnBeforeStopFreeSpins;
			_slotState.StartAutospins += OnStartAutospins;
			_slotState.StopAutospins += OnStopAutospins;

			var bigVideoActivator = new BigVideoActivator(MachineEnvironment.ReelEngine, _context, _bigVideoHolder);

			var stackDetector = new ViewReelsSuperStackDetector(new Evtero.Size(_graphicsSlotParams.SlotRows, _graphicsSlotParams.SlotRows),
				new Evtero.Size(_graphicsSlotParams.SlotColumns, _graphicsSlotParams.SlotRows),
			_graphicsSlotParams.WildIcons.Select(i => i.IconIndex).ToList());

			// The same playlist instance goes to the builder and to the sound callbacks here, so
			// both control one playback.
			_playlist = new ElvisPlaylist((_context.SoundsScene as SceneObject));
			MachineEnvironment.AbstractActionPlanBuilder =
				new ElvisActionPlanBuilder(MachineEnvironment.ReelEngine,
					MachineEnvironment.LineModel,
					MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName, MachineEnvironment.AnticipatorActivator,
					MachineEnvironment.WildActivator, MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator,
					MachineEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>(), MachineEnvironment.IconModel, bigVideoActivator, stackDetector, _playlist,
					_graphicsSlotParams);
		}

		public override void Unsubscribe()
		{
			// Guards the case where ProcessEnvironment never ran and nothing was subscribed.
			if (_slotState != null)
			{
				_slotState.StartFreeSpins -= SlotStateOnStartFreeSpins;
				_slotState.BeforeStopFreeSpins -= SlotStateOnBeforeStopFreeSpins;
				_slotState.StartAutospins -= OnStartAutospins;
				_slotState.StopAutospins -= OnStopAutospins;
			}

			base.Unsubscribe();
		}

		private void OnStopAutospins()
		{
			_soundHoldAction.Release();
		}

		private void OnStartAutospins()
		{
			_soundHoldAction.Hold();
		}

		private void SlotStateOnBeforeStopFreeSpins(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse spinResponse)
		{
			_soundHoldAction.Release();
		}

		private void SlotStateOnStartFreeSpins(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse spinResponse)
		{
			_soundHoldAction.Hold();
		}

		/// <summary>
		/// Restarts the playlist from a stopped state with regular spin sound disabled.
		/// </summary>
		private void StartFsBgSound()
		{
			_playlist.Stop();
			_playlist.IsPlayRegularSpinSound = false;
			_playlist.Play();
		}

		/// <summary>
		/// Pauses the playlist and re-enables regular spin sound.
		/// </summary>
		private void EndFsBgSound()
		{
			_playlist.Pause();
			_playlist.IsPlayRegularSpinSound = true;
		}
	}
}
