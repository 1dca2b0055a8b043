/*
 * Shared base for feature animations that play a video node from a separately loaded scene.
 * LoadVideoScene loads the scene once, wraps it in a bridge node attached to the game scene at
 * draw order 100 and fits its position. ShowVideoActions then builds a play, wait and reset
 * sequence for one video node in that scene. StartActionAsync drives an action from a component's
 * frame pulse and completes a task when the action reports Done. The loaded scene stays cached in
 * _videoScene until UnLoadVideoScene clears it, and Dispose stops any running activator before
 * unloading.
 */
using System;
using System.Threading.Tasks;
using Evtero; 
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ZALVETIA.Machines.Shared;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using ControlNode = Evtero.Scene.V3.ControlNode;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysAnimationBase
    {
        protected readonly LoadContext _context;
        protected readonly GameComponent _gameScene;
        private ActionActivator _actionActivator;
        protected GameComponent _videoScene;
        private GameComponent _bridge;

        protected WildMonkeysAnimationBase(LoadContext context)
        {
            _context = context;
            _gameScene = context.GameScene;
        }

        /// <summary>
        /// Loads the scene first if needed, then returns a zero-length action when the id is not
        /// found; otherwise it posts "play", waits as long as the play state's enter action lasts,
        /// and posts "default".
        /// </summary>
        protected AbstractIntervalAction ShowVideoActions(string scenePath, string videoId)
        {
            LoadVideoScene(scenePath);

            var video = _videoScene.FindById<ControlNode>(videoId);
            if (video == null)
                return new EmptyIntervalAction(0);
            return new SequenceInterval(
                new FuncIntervalAction(() => { video.PostStateMachineEvent("play"); }),
                new EmptyIntervalAction(video.StateMachine.FindStateById("play").EnterAction.DurationInMilliseconds),
                new FuncIntervalAction(() => { video.PostStateMachineEvent("default"); }));
        }

        protected virtual void LoadVideoScene(string scenePath)
        {
            // Loads only once; later calls reuse the cached scene until UnLoadVideoScene sets the
            // field back to null.
            if (_videoScene != null)
                return;

            _videoScene = _context.ResourceFactory.Load<AbstractNode>(scenePath);
            _bridge = new Evtero.Scene.V2ToV3Migration.SceneObject2Node(_gameScene.Game, _videoScene as AbstractNode);

            _gameScene.AddChild(_bridge);
            _bridge.DrawOrder = 100;

            CorrectVideoPosition(_videoScene);
        }

        public virtual void UnLoadVideoScene()
        {
            // When a game scene exists, only the bridge is detached; the loaded scene is disposed
            // only on the branch where there is no game scene.
            if (_gameScene != null)
            {
                _gameScene.RemoveChild(_bridge);
                _videoScene = null;
            }
            else
            {
                _videoScene?.Dispose();
            }
            _videoScene = null;
        }

        protected FuncIntervalAction GetHoldSpinButtonAction()
        {
            // Posts PopupIsOpened through the event aggregator when the action runs, not when it
            // is built.
            return new FuncIntervalAction(() => _context.EventAggregator.SendMessageAsync<PopupIsOpened>());
        }

        protected virtual void CorrectVideoPosition(GameComponent videoScene)
        {
            // On iPad the video scene copies the X and Y scale of the context scene before being
            // centred.
            if (Utils.IsIPad)
            {
                videoScene.GetTransformModel().Scale = new Vector2D(_context.Scene.GetTransformModel().Scale.X, _context.Scene.GetTransformModel().Scale.Y);
            }
            Utils.CenterSceneFullPosition(videoScene);
        }

        public Task StartActionAsync(GameComponent component, AbstractAction abstractAction)
        {
            // The task completes with a null result when the action raises Done; this method never
            // faults or cancels it.
            var taskSource = new TaskCompletionSource<object>();
            // Only one activator is kept in the field, so starting a second action replaces it and
            // Dispose stops only the latest one.
            _actionActivator = new ActionActivator(component.GetFramePulse(), abstractAction);
            // ReSharper disable once ConvertToLocalFunction
                Action action = null;
                // The handler unsubscribes itself so it runs once; it is declared as null first so
                // the lambda can refer to itself.
                action = () =>
                {
                    _actionActivator.Stop();
                    _actionActivator = null;
                    abstractAction.Done -= action;
                    taskSource.TrySetResult(null);
                };
                abstractAction.Done += action;
            _actionActivator.Start();
            return taskSource.Task;
        }

        public void Dispose()
        {
            // Stops an action still in progress, then detaches the video scene.
            _actionActivator?.Stop();
            UnLoadVideoScene();
        }
    }
}
