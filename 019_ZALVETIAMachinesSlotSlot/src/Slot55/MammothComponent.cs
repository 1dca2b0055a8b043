/*
 * Loads a scene, wraps it in a node and places it on the game scene at draw order 10. The scene's
 * "show" action plays when a spin carries wild data. On load, the first "show" state and the first
 * "anim" state with a positive enter duration are chosen. The "anim" action is exposed as
 * HideAction. The "show" action's start and end send reel Accelerate and Decelerate messages. The
 * show is registered as a lazy parallel action on the stopping request process.
 */
using System.Linq;

using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Components;

using Evtero.Actions.Interval;
using Evtero.Scene.V2ToV3Migration;

using ContentSystem.Resources;

using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;
using ReelsEvents = ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using Evtero.Fsm;


using Evtero.Scene.V3;

using XLog;
using Slots.Common.Machines;
namespace ZALVETIA.Machines.Slot.Slot.Slot55
{
	internal class MammothComponent : EnvironmentComponent
	{
		#region Fields

		private readonly string _sceneName;

		private GameComponent _gameScene;

		private ControlNode _scene;
		private SceneObject2Node _sceneHolder;

        private AbstractIntervalAction _actionToShow;
		private BaseReelsGame _reelsGame;
		private AbstractIntervalAction _hideAction;
		private ResponseWrapper _responseWrapper;
		private IResourceFactory _resourceFactory;
		#endregion

		#region Properties

        public AbstractIntervalAction HideAction 
		{ 
			get { return this._hideAction; }
		}
		
		#endregion

		#region Constructors

		public MammothComponent(string sceneName)
		{
			this._sceneName = sceneName;
		}

		#endregion

		#region Overrides of EnvironmentComponent

		public override void Load(LoadContext context)
		{
			base.Load(context);
			this._responseWrapper = context.ResponseWrapper;
			this._resourceFactory = context.ResourceFactory;
			this._gameScene = context.GameScene;
			this._reelsGame = context.ReelsGame;
			// The `as` cast gives null if the loaded node is not a ControlNode.
			this._scene = this._resourceFactory.Load<AbstractNode>(this._sceneName) as ControlNode;
			this._sceneHolder = new SceneObject2Node(context.Game, this._scene); 

			var SpecialAnims = this._scene.StateMachine
				.FindAllStatesById<AbstractState>("show");

			// Only states whose enter action lasts more than 0 ms qualify. If none does,
			// HideAction stays null.
			var tempAnimation1 = this._scene.StateMachine
				.FindAllStatesById<AbstractState>("anim").FirstOrDefault(t => t.EnterAction.DurationInMilliseconds > 0); 



			if (tempAnimation1 != null)
			{
				this._hideAction = tempAnimation1.EnterAction;
			}

			
 {
                    // The same positive-duration rule picks the action that Initialize hooks to
                    // reel acceleration.
                    var tempAnimation = SpecialAnims.FirstOrDefault(t => t.EnterAction.DurationInMilliseconds > 0);

				if (tempAnimation != null)
				{
					this._actionToShow = tempAnimation.EnterAction;
				}
			}
		}

		public override void Initialize()
		{
			base.Initialize();

			// The draw order is set before the holder is added to the game scene.
			this._sceneHolder.DrawOrder = 10;
			this._gameScene.AddChild(this._sceneHolder);
            // The reels accelerate when the show action begins and decelerate when it is done, so
            // their speed follows the animation's length.
            this._actionToShow.Beginning += () => MachineEnvironment.EventAggregator.SendMessageAsync<ReelsEvents.Accelerate>();
            this._actionToShow.Done += () => MachineEnvironment.EventAggregator.SendMessageAsync<ReelsEvents.Decelerate>();

			// LazyAction builds its action only when the process runs, so wildIconInfo comes from
			// that spin's response and not from the moment of Initialize.
			this._reelsGame.GameLogic.AddParallelAction(_reelsGame.GameLogic.MakeRequestToStoppingNextProcess,
				new LazyAction(() => 
                {
					// A spin with no wild data gets an empty action, so the scene gets no "show"
					// event.
					if (_responseWrapper.SpinResult.wildIconInfo == null)
					{
						return new EmptyIntervalAction();
					}
					return new FuncIntervalAction(() =>
						{
                            _scene.StateMachine.SendEvent(new ParamEvent<string>("show"));
						});
				}));
		}

		public override void Unload(LoadContext context)
		{
			if (this._gameScene != null)
			{
				// The field is cleared after removal, so a second Unload skips this block.
				this._gameScene.RemoveChild(this._sceneHolder);
				this._gameScene = null;
			}
			base.Unload(context);
		}

		public override void Dispose()
		{
			// The null check and reset make a repeated Dispose harmless.
			if (this._sceneHolder != null)
			{
				this._sceneHolder.Dispose();
				this._sceneHolder = null;
			}
			base.Dispose();
		}
		#endregion
	}
}
