/*
 * Acts as a runner step after a spin. When the result holds any plus-one icons, it clears the
 * scatter and free-spin-begin flags on the current stop response. It then runs the scatter
 * animation through a RunnerActionActivator that is given the awaiter. Load must run before
 * Initialize, which hands the context to the animation.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
	internal class MoonlightSantaScatterComponent : SlotComponent, IRunnerComponent
	{
		private readonly MoonlightSantaScatterAnimation _animation;
		private readonly List<int> _plusOneIcons;

		private LoadContext _loadContext;

		private RunnerActionActivator _actionActivator;

		public MoonlightSantaScatterComponent(List<int> plusOneIcons, MoonlightSantaScatterAnimation animation)
		{
			_animation = animation;
			_plusOneIcons = plusOneIcons;
		}

		public override void Load(LoadContext context)
		{
			_loadContext = context;
			// The activator uses the context's scene and cancellation token, so cancelling that
			// token affects the animations it runs.
			_actionActivator = new RunnerActionActivator(_loadContext.Scene, _loadContext.CancellationTokenSource.Token);
		}

		public override void Initialize()
		{
			_animation.Initialise(_loadContext);
		}

		public void Run(Awaiter<bool> awaiter)
		{
			var positions = SpinResult.FindIcons(_plusOneIcons);
			// With no plus-one icons, no action is started and the awaiter is not passed on.
			if (positions == null || positions.Count <= 0)
			{
				return;
			}
			// Code that later reads this response no longer sees it as a scatter or as the start
			// of free spins.
			GameStateMachine.Stop.CurrentResponse.IsScatter = false;
			GameStateMachine.Stop.CurrentResponse.FreeSpins.IsBegin = false;

			AbstractIntervalAction intervalAction = _animation.BuildAnimation(positions);
			_actionActivator.Start(intervalAction, awaiter);
		}
	}
}
