/*
 * Adds a phoenix scene to the common wild activator component. The scene is reset each time a spin
 * request is entered. When a stop response exists, Run scans the response's last reel for an icon
 * equal to 2. On a match it initializes the scene, reports an open popup, and plays a delay
 * followed by the built wild animation. It then releases the awaiter when that sequence is done.
 * The scene's "anim" event is sent as well.
 */
using System;
using System.Collections.Generic;

using Evtero.Scene.V3;
using Evtero.Fsm;
using Evtero.Events;

using Evtero.Actions;
using Evtero.Actions.Interval;

using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;

using ReelsEngine.V2ToV3Migration;


using ZALVETIA.Machines;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot58
{
	internal class PhoenixWildActivatorComponent : CommonWildActivatorComponent, IRunnerComponent
	{
		private ControlNode _phoenixScene;
		private PhoenixActionPlanBuilder _actionPlanBuilder;
        private ReelsEngine.BaseGame.Config.IGameConfig _gameConfig;
		private GameEnvironment _gameEnvironment;

		private ActionActivator _actionActivator;
        
		public PhoenixWildActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes)
			: base(slotColumns, wildIndexes, 2)
		{
		}

		public override void Load(LoadContext context)
		{
			base.Load (context);
			this._gameConfig = context.ReelsGame.GameConfig;
			this._gameEnvironment = context.GameEnvironment;
		}

		public override void Unload(LoadContext context)
		{
			base.Unload(context);
			this._actionActivator = null;
		}

		public override void Subscribe()
		{
			base.Subscribe();

            // The reset is hooked to entering MakeRequest, so the phoenix scene is cleared before
            // every new spin request.
            GameStateMachine.MakeRequest.Entering += ResetPhoenixScene;
		}
		
		public override void Unsubscribe()
		{
            GameStateMachine.MakeRequest.Entering -= ResetPhoenixScene;
			
			base.Unsubscribe();
		}

		public override void Initialize()
		{
			base.Initialize();

			this._phoenixScene = this._scene.FindById<ControlNode>("wild_phoenix");
			this._actionPlanBuilder = this._gameEnvironment.GetActionPlanBuilder<PhoenixActionPlanBuilder>();
		}

		private void ResetPhoenixScene()
		{
			// The scene is first sent to its "empty" state and only then deinitialized.
			this._phoenixScene.StateMachine.SendEvent(new ParamEvent<string>("empty"));
			// Mr.Valentine Scene needs manual deinitialize
			this._phoenixScene.Deinitialize();
		}

        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, Evtero.Components.GameComponent[][] wilds, Evtero.Components.GameComponent animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            // Any convention passed in is replaced, so wilds here always use the phoenix names.
            nameConvention = new PhoenixWildNameConvention();
            return new PhoenixWildActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder, _wildIndexes, nameConvention);
        }

        public void Run(Awaiter<bool> awaiter)
		{
			// Without a current stop response nothing runs and the awaiter is left untouched.
			var result = base.GameStateMachine.Stop.CurrentResponse;
			if (result != null)
			{
				// This single AddRef is matched by one Release, either when the interval is done
				// or at the check below.
				awaiter.AddRef();
				var last = base.GameStateMachine.Stop.CurrentResponse.ViewReels;
				// Only the last reel is checked, and the break stops after the first match, so at
				// most one animation starts per run.
				foreach(var i in last[last.Count-1])
				{
					if( i == 2)
					{
						this._phoenixScene.Initialize();
						MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
						var anim = this._phoenixScene.StateMachine.FindStateById<AbstractState>("anim");
						var phoenixAnimAction = _actionPlanBuilder.BuildWildAnimation(
							result.WinLines, result.ViewReels, _gameConfig.RegularSpinConfig, _gameEnvironment.RegularSpinSoundModel);
						var action = new EmptyIntervalAction ();
						// The delay first equals the "anim" enter duration and is halved when the
						// wild plan has any duration. For example, 2000 ms becomes 1000 ms, and
						// then the wild plan starts. The sequence holds this same action instance.
						action.DurationInMilliseconds = anim.EnterAction.DurationInMilliseconds;
						SequenceInterval interval = new SequenceInterval(new[] {  action, phoenixAnimAction } );
						if(phoenixAnimAction.DurationInMilliseconds > 0)
						{
							action.DurationInMilliseconds = action.DurationInMilliseconds/2;
						}
						interval.Done += awaiter.Release;
						// The sequence is driven by the scene's frame pulse.
						this._actionActivator = new ActionActivator ( this._scene.GetFramePulse(), interval);
                        _actionActivator.Start();
						// skip animation by state machine transition action
						this._phoenixScene.StateMachine.SendEvent(new ParamEvent<string>(anim.Id));
						break;
					}
				}

				// The awaiter is released at once when no animation was started or the current one
				// is already done, so the caller is not left waiting.
				if(this._actionActivator == null || this._actionActivator.Action.IsDone)
				{
					awaiter.Release();
				}
			}
		}
	}
}
