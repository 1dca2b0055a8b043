using Evtero.Actions;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Plays an action on the frames of the scene it belongs to; done when the action is.
	/// </summary>
	public class ActionOnceExecute : BaseOnceExecute
	{
		private readonly AbstractAction _action;
		private readonly GameComponent _scene;
		private ActionActivator _activator;

		public ActionOnceExecute(AbstractAction action, GameComponent scene, bool isInitial) : base(isInitial)
		{
			_action = action;
			_scene = scene;
		}

		protected override void InternalStart()
		{
			// (An older scene object that the executor runs on through its wrapper, which stands in no tree, plays on its own frames.)
			var pulse = _scene is Evtero.Scene.V2ToV3Migration.Node2SceneObject wrapper ? wrapper.SceneObject.FramePulse
				: _scene is AbstractNode node ? CommonNodeExtensions.GetFramePulse(node) : _scene.Game.FramePulse;
			_activator = new ActionActivator(pulse, _action);
			_action.Done += OnActionDone;
			_activator.Start();
		}

		private void OnActionDone()
		{
			_action.Done -= OnActionDone;
			_activator?.Stop();
			RaiseDoneEvent();
		}

		/// <summary>
		/// Ends an action still playing, without reporting it done.
		/// </summary>
		public override void Dispose()
		{
			_action.Done -= OnActionDone;
			if (_activator != null)
			{
				if (_activator.Started)
					_activator.End();
				_activator = null;
			}
			base.Dispose();
		}
	}
}
