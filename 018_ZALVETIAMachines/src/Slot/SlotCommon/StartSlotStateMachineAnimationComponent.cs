/*
 * Shows the start-slot animation scene and releases its resources at one of two points: when a
 * timer sized to the animation ends, or when the init-game state exits with a response that has
 * collapsing, bonus, scatter or respins. Load subscribes to that init-game exit event. Initialize
 * centers a popup scene, adds a fade overlay and moves the scene under the first non-null game
 * child. FreeResources is guarded by _isResourceFree, so whichever path comes first does the
 * release and the other does nothing.
 */
using System;
using Evtero;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using XLog;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
	/// <summary>
	/// Start slot animation component. Free resourses after all collapsing, bonus and repin on response.
	/// </summary>
	[Obsolete("Old start slot animation component. Do not use it.")]
	internal class StartSlotStateMachineAnimationComponent : StartSlotAnimationComponent
	{
		private static readonly Logger Log = LogManager.Default.GetLogger("StartSlotStateMachineAnimationComponent");

		private Evtero.Ext.Scene.FadeSceneObject _fadeScene;
		protected GameStateMachine<SpinResponse> _gameStateMachine;
		/// <summary>
		/// Set at the start of FreeResources; after that, both FreeResources and OnInitGame return
		/// at once.
		/// </summary>
		protected bool _isResourceFree;

		/// <summary>
		/// The game child the scene was moved under in Initialize; FreeResources removes the scene
		/// from it.
		/// </summary>
		private Evtero.Components.GameComponent _componentManager;

		public StartSlotStateMachineAnimationComponent(string animStateName = "anim", bool isPopup = true) : base(animStateName, isPopup)
		{
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);

			_gameStateMachine = context.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
			_gameStateMachine.InitGame.ParamedExited += OnInitGameExited;
		}

		private void OnInitGameExited(SpinResponse current, object previous)
		{
			OnInitGame(current);
		}

		public override void Initialize()
		{
			base.Initialize();
			// A missing or non-popup scene gets no centering, fade or reparenting, so _fadeScene
			// and _componentManager stay null.
			if (_sceneObject == null || !_isPopup)
				return;
			Shared.Utils.CenterSceneFullPosition(_sceneObject);

			_fadeScene = new Evtero.Ext.Scene.FadeSceneObject(_sceneObject.Game, 0.6f);
			_sceneObject.AddChild(_fadeScene);

			// Takes the first non-null child, detaches the scene from its current parent and
			// re-adds it there; if every child is null, the scene stays put.
			for (int i = 0; i < _sceneObject.Game.Children.Count; i++)
			{
				_componentManager = _sceneObject.Game.Children[i];
				if (_componentManager != null) // Fix replace to end of children
				{
					Evtero.Ext.GameComponentExtensions.GetParent(_sceneObject)?.RemoveChild(_sceneObject);
					_componentManager.AddChild(_sceneObject);
					break;
				}
			}
		}

		private void OnInitGame(SpinResponse response)
		{
			if (_isResourceFree)
				return;
			try
			{
				// For example, ReSpinCount 1 alone triggers the release; a plain response leaves
				// it to the timer.
				if (response.IsCollapsing || response.IsBonus || response.IsScatter || response.ReSpinCount > 0)
				{
					var token = _loadContext.CancellationTokenSource.Token;
					// FreeResources runs on the game thread while this caller blocks until it
					// finishes or the load token is cancelled.
					MachineEnvironment.Dispatcher.ToGameThreadAsync(() =>
					{
						FreeResources();
					}).Wait(token);
				}
			}
			catch (NullReferenceException)
			{
				// Records which reference or flag values were involved, then rethrows so the
				// exception still propagates.
				string log = "Call of private void OnInitGame(SpinResponse response): ";

				if (_loadContext == null)
					log += "_loadContext == null, ";
				else if (_loadContext.CancellationTokenSource == null)
					log += "_loadContext.CancellationTokenSource == null, ";

				if (response == null)
					log += "response == null, ";
				else
				{
					log += "response.IsCollapsing == " + response.IsCollapsing;
					log += ", response.IsBonus == " + response.IsBonus;
					log += ", response.IsScatter == " + response.IsScatter;
					log += ", response.ReSpinCount == " + response.ReSpinCount;
				}

				if (MachineEnvironment.Dispatcher == null)
					log += "MachineEnvironment.Dispatcher == null";

				Log.Warn(log);
				throw;
			}
		}

		protected override void StartFreeResourceTimer()
		{
			// The longer of the animation and sound durations, with a missing state counted as 0;
			// 1200 ms and 800 ms give 1200 ms.
			MaxAnimTime = Math.Max(_animState?.EnterAction.DurationInMilliseconds ?? 0f, _soundState?.EnterAction.DurationInMilliseconds ?? 0f);
			if (MaxAnimTime > 0)
			{
				FreeResoursesTimer = new GameTimer(MaxAnimTime, GameTimer.TimerMode.OneTime);
				FreeResoursesTimer.Elapsed += AnimationCompleted;
			}
		}

		protected virtual void AnimationCompleted()
		{
			Log.Info("Call of void AnimationCompleted()");
			// Unhooked first so this handler does not stay subscribed to the timer after the
			// release.
			if (FreeResoursesTimer != null)
				FreeResoursesTimer.Elapsed -= AnimationCompleted;
			FreeResources();
		}

		protected override void FreeResources()
		{
			Log.Info("Call of void FreeResources()");
			if (_isResourceFree)
				return;

			_isResourceFree = true;

			if (_sceneObject != null)
			{
				if (_componentManager != null)
					_componentManager.RemoveChild(_sceneObject);
				_sceneObject.RemoveChild(_fadeScene, ComponentRemoveMode.LeaveChildren | ComponentRemoveMode.ClearIdx);
				_fadeScene = null;
			}
			if (_gameStateMachine != null)
				_gameStateMachine.InitGame.ParamedExited -= OnInitGameExited;
			_gameStateMachine = null;
			_componentManager = null;
			base.FreeResources();
		}

	}
}
