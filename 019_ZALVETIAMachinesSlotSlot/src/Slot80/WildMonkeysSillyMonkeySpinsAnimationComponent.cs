/*
 * Plays the silly-monkey spins animation during free spins when the response's freeSpinModeId is 2
 * and it has win lines, then sets the footer win whether or not the animation ran. Load creates
 * the animation, Initialize initializes it and subscribes to the end-of-free-spins state so the
 * video scene is unloaded there, and Unsubscribe removes that handler.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot49;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Fsm;
using Evtero.Scene.V3;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
	internal class WildMonkeysSillyMonkeySpinsAnimationComponent : SlotComponent, IRunnerComponent
	{
		private readonly FooterComponent _footerComponent;

		private readonly WildMonkeysFreeSpinsBgSoundComponent _freeSpinsBgSoundComponent;

		private BaseReelsGame _reelsGame;

		private WildMonkeysSillyMonkeySpinsAnimation _animation;

		public WildMonkeysSillyMonkeySpinsAnimationComponent(
			FooterComponent footerComponent,
			WildMonkeysFreeSpinsBgSoundComponent freeSpinsBgSoundComponent) : base()
		{
			_footerComponent = footerComponent;
			_freeSpinsBgSoundComponent = freeSpinsBgSoundComponent;
		}

		public override void Load(LoadContext context)
		{
			_reelsGame = context.ReelsGame;
			_animation = new WildMonkeysSillyMonkeySpinsAnimation(context, _freeSpinsBgSoundComponent);
		}
		public override void Initialize()
		{
			_animation.Initialize(_reelsGame);
			SetGameEnvironment(MachineEnvironment);

			GameStateMachine.EndOfFreeSpins.Entered += UnloadAnimationResources;
		}
		public override void Unsubscribe()
		{
			// Returns early when the state machine or its end-of-free-spins state is not set, so
			// unsubscribing cannot fail then.
			if (GameStateMachine == null || GameStateMachine.EndOfFreeSpins == null)
			{
				return;
			}

			GameStateMachine.EndOfFreeSpins.Entered -= UnloadAnimationResources;
		}
		public async void Run(Awaiter<bool> awaiter)
		{
			if (_footerComponent.Footer.IsFreeSpins && CurrentResponse.freeSpinModeId == 2 && CurrentResponse.WinLines.Count > 0)
			{
				// AddRef holds the awaiter while the animation plays so the caller waits for it;
				// Release lets the caller continue.
				awaiter.AddRef();
				await _animation.StartAnimation(CurrentResponse);
				awaiter.Release();
			}
			// A positive RandomEventMultiplier divides the shown win, e.g. 300 with multiplier 3
			// shows 100; zero or less shows the full amount and avoids division by zero.
			_footerComponent.Footer.SetWin(CurrentResponse.RandomEventMultiplier > 0 ? (CurrentResponse.WinAmount / CurrentResponse.RandomEventMultiplier) : CurrentResponse.WinAmount, 0);
		}

		private void UnloadAnimationResources()
		{
			_animation.UnLoadVideoScene();
		}

		public override void Dispose()
		{
			// The null-conditional lets Dispose run even if Load never created the animation.
			_animation?.Dispose();

			base.Dispose();
		}
	}
}
