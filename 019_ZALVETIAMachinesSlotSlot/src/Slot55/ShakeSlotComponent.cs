/*
 * Shakes the side and bottom of the slot on spins that carry wild data. Both nodes are looked up
 * once in Initialize. A lazy parallel action on the stopping request process decides on each spin
 * whether to send the "shake" event to both.
 */
using Evtero.Fsm;
using Evtero.Events;

using Evtero.Actions;
using Evtero.Actions.Interval;

using Evtero.Components;
using Evtero.Scene.V2ToV3Migration;

using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using ReelsEngine.V2ToV3Migration;
using static ReelsEngine.BaseGame.ActionPlans;

using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

using ContentSystem.Scenes;

using Evtero.Scene.V3;
using Evtero.Actions.Interval;
namespace ZALVETIA.Machines.Slot.Slot.Slot55
{
	internal class ShakeSlotComponent : EnvironmentComponent
	{
		private BaseReelsGame _reelsGame;
		private GameComponent _scene;
		private ResponseWrapper _responseWrapper;

		public override void Load(LoadContext context)
		{
			base.Load(context);
			this._responseWrapper = context.ResponseWrapper;
			this._reelsGame = context.ReelsGame;
			this._scene = context.Scene;
		}

		public override void Initialize()
		{
			base.Initialize();
			var shakeObject = _scene.FindById<ControlNode>("slot_side_shake");
			var shakeBotObject = _scene.FindById<ControlNode>("slot_bot_shake");
			// The lazy action reads the current spin's wildIconInfo each time it runs, and the two
			// nodes found above are captured by the closure.
			_reelsGame.GameLogic.AddParallelAction(_reelsGame.GameLogic.MakeRequestToStoppingNextProcess,
				new LazyAction(() =>
					{
						if (_responseWrapper.SpinResult.wildIconInfo == null)
						{
							// Without wild data the returned empty action does nothing.
							return new EmptyIntervalAction();
						}
						return new FuncIntervalAction(() =>
							{
								// Both nodes receive the same event together, inside one action.
								shakeObject.StateMachine.SendEvent(new ParamEvent<string>("shake"));
								shakeBotObject.StateMachine.SendEvent(new ParamEvent<string>("shake"));
							});
					}));
		}
	}
}
