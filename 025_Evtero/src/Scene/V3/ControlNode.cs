using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Models;
using Evtero.Scene.Components;

namespace Evtero.Scene.V3
{
	/// <summary>
	/// A container with its own frame pulse, state machine and named actions. The pulse joins
	/// the game's pulser pass while the node updates, so the state machine and actions advance
	/// with the node (and stop when it stops updating).
	/// </summary>
	public class ControlNode : ContainerNode, IControlComponentHolder, IBaseComponentHolder
	{
		public static new readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());

		public override ComponentMap GetComponentMap() => ComponentMap;

		protected static new ComponentMap RegisterComponents(ComponentMap map)
		{
			map.Register<ControlNode, BaseState>(node => node._stateMachine);
			map.Register<ControlNode, IFramePulse>(node => node.FramePulse);
			map.Register<ControlNode, ActionsCollection>(node => node.Actions);
			return AbstractNode.RegisterComponents(map);
		}

		public readonly ActionsCollection Actions;
		private ManualFramePulse _framePulse;
		private BaseState _stateMachine;

		public ControlNode(Game game, int capacity = 0) : base(game, capacity)
		{
			Actions = new ActionsCollection();
		}

		public ControlNode(Game game, TransformModel transformModel, int capacity = 0) : base(game, transformModel, capacity)
		{
			Actions = new ActionsCollection();
		}

		public IFramePulse FramePulse => _framePulse ??= new ManualFramePulse();

		public ActionsCollection ActionsCollection => Actions;

		/// <summary>The node as a one-node array (a mode's slot objects, where a mode has one node).</summary>
		public ControlNode[] GetArray() => new[] { this };

		public BaseState StateMachine
		{
			get => _stateMachine;
			set
			{
				_stateMachine = value;
				if (_stateMachine != null)
					_stateMachine.FramePulse = FramePulse;
			}
		}

		public override void SetInUpdateRenderLoop(bool inLoop)
		{
			base.SetInUpdateRenderLoop(inLoop);
			if (!inLoop && _framePulse != null)
				Game.PulserPass.Remove(_framePulse);
		}

		public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
		{
			base.Update(time, transformModel, customModels);
			if (_framePulse != null)
				Game.PulserPass.Add(_framePulse);
		}

		public override void SendToStateMachine(Event e) => _stateMachine?.SendEvent(e);

		public override void PostToStateMachine(Event e) => ContextMarshaller.MarshalAsync(Game, ev => { _stateMachine?.SendEvent(ev); }, e);

		protected override void OnInitialize()
		{
			base.OnInitialize();
			StateMachine?.Start();
		}

		protected override Task OnInitializeAsync()
		{
			StateMachine?.Start();
			return base.OnInitializeAsync();
		}

		public override void RestartStateMachine()
		{
			StateMachine?.Restart();
			base.RestartStateMachine();
		}
	}
}
