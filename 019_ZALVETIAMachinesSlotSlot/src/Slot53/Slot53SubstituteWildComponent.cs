/*
 * Plays a flying-object sequence after the reels stop and substitutes icons cell by cell as it
 * arrives. Load wraps the loaded scene in a fade object and records its start position. Initialize
 * hooks game-logic states and hands BuildFlyingAction, wrapped in a LazyAction, to the
 * stopping-to-next-process step. Entering the next process resets the object, while entering
 * Stopping makes every entity visible again.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using Slots.Common.Utils.AnimatePropertyActions;
using Evtero.Ext.Scene;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using Slots.Common;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot53
{
    internal class Slot53SubstituteWildComponent: SubstituteWildComponent
    {
        private SceneObject _flyingScene;
        FadeSceneObject _fadeObject;
        private Vector2D _startPosition;
        private const int FlyDuration = 1200;
        
        private SceneObject _iconRendererObject;
        private IReelsConfig _reelConfig;

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            // Both casts need MachineEnvironment to be a GameEnvironment and throw
            // InvalidCastException otherwise; they run after the base setup.
            _iconRendererObject = (SceneObject)((GameEnvironment)MachineEnvironment).AnimIconRenderObject;
            _reelConfig = ((GameEnvironment)MachineEnvironment).ReelConfig;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _flyingScene = context.ResourceFactory.Load<SceneObject>("slot/lupa.object");
            // The fade object gets the lowest draw order and owns the flying scene, so attaching
            // or detaching it on the icon renderer adds or removes the whole effect.
            _fadeObject = new FadeSceneObject(_flyingScene.Game,0.4f);
            _fadeObject.DrawOrder = int.MinValue;
            _fadeObject.AddChild(_flyingScene);
            _startPosition = _flyingScene.TransformModel.Position;
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);
            // Null-conditional because Load may not have created the fade object.
            _fadeObject?.Dispose();
        }

        public override void Initialize()
        {
            _reelsGame.GameLogic.NextProcess.Entered += OnNextProcessEntered;
            _reelsGame.GameLogic.Stopping.Entering += OnStoppingEntering;

            _reelsGame.GameLogic.MakeRequestToStoppingNextProcess.Action = new LazyAction(BuildFlyingAction);
        }

        public override void Deinitialize()
        {
            // Must remove exactly the handlers Initialize added.
            _reelsGame.GameLogic.NextProcess.Entered -= OnNextProcessEntered;
            _reelsGame.GameLogic.Stopping.Entering -= OnStoppingEntering;
            base.Deinitialize();
        }

        /// <summary>
        /// Resets the effect for the next spin: state machine back to default, fade object detached
        /// from the renderer, position restored, and icons above 12 hidden.
        /// </summary>
        private void OnNextProcessEntered()
        {
            _flyingScene.StateMachine.SendEvent(new ParamEvent<string>("default"));
            _iconRendererObject.RemoveChild(_fadeObject);
            _flyingScene.TransformModel.Position = _startPosition;
            SetVisible(false);
        }

        private void OnStoppingEntering()
        {
            foreach (var entity in _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array)
            {
                _reelsGame.ReelEngine.SetVisible(entity, true);
            }
        }

        private AbstractIntervalAction BuildFlyingAction()
        {
            var viewReels = SpinResult.viewReels;
            var actions = new List<AbstractIntervalAction>();

            // if action is empty Intervals break
            actions.Add(new EmptyIntervalAction());
            
            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    // Copies are captured because a for-loop counter is shared by every closure;
                    // without them each Done handler would see the final i and j. Here i is the
                    // row and j the reel.
                    int reelIndex = j;
                    int lineIndex = i;
                    int icon = viewReels[i][j];
                    if (icon >= 12)
                    {
                        // Target is the renderer's position plus one symbol size per reel and row;
                        // for example, SymbolSize 100 by 120 at row 1 reel 2 gives an offset of
                        // (200, 120).
                        var pos = _iconRendererObject.TransformModel.Position + new Vector2D(_reelConfig.SymbolSize.X * j, _reelConfig.SymbolSize.Y * i);
                        var interval = new MoveToPositionAction(_flyingScene, pos, FlyDuration)
                        {
                            DurationInMilliseconds = FlyDuration,
                            
                        }
                        .WithInterpolateFunction((a, b, t) => a + (b - a) * t);
                        // Cell number within the view, used as an offset from 122 for
                        // SubstituteEntity. With 5 reels, row 1 reel 2 gives 2 + 1 * 5 = 7, so 129
                        // is passed.
                        int pos1 = j + i * viewReels[i].Count;
                        interval.Done += () => _reelsGame.ReelEngine.SubstituteEntity(reelIndex, lineIndex, icon, pos1 + 122, true);
                        actions.Add(interval);
                    }

                }
            }
            
            // A count above 1 means at least one cell qualified. Only then does the show step go
            // first and the return flight with its hide event go last, so a spin with no such
            // icons yields just the empty action.
            if (actions.Count > 1)
            {
                actions.Insert(0, BuildStartFlyingAction());
                var mainInterval = new MoveToPositionAction(_flyingScene, _startPosition, FlyDuration)
                {
                    DurationInMilliseconds = FlyDuration,
                }
                .WithInterpolateFunction((a, b, t) => a + (b - a) * t);
                mainInterval.Done += () => _flyingScene.StateMachine.SendEvent(new ParamEvent<string>("hide"));
                actions.Add(mainInterval);
            }
            
            return new SequenceInterval(actions);
        }

        private AbstractIntervalAction BuildStartFlyingAction()
        {
            var pos = new EmptyIntervalAction();
            // Runs when the sequence begins: sends Accelerate, attaches the fade object to the
            // icon renderer and shows the flying scene.
            pos.Beginning += () =>
            {
                ((IEventPublisher)MachineEnvironment.EventAggregator).SendMessageAsync<Accelerate>();
                _iconRendererObject.AddChild(_fadeObject);
                _flyingScene.StateMachine.SendEvent(new ParamEvent<string>("show"));
            };
            return pos;
        }

        private void SetVisible(bool visible)
        {
            var reels = SpinResult.viewReels;
            for (int i = 0; i < reels.Count; i++)
            {
                for (int j = 0; j < reels[i].Count; j++)
                {
                    var icon = reels[i][j];
                    // GetStopedEntity takes reel then row, so j and i swap roles relative to the
                    // viewReels indexing; cells without an entity are skipped.
                    var entity = _reelsGame.ReelEngine.GetStopedEntity(j,i);
                    if(icon > 12 && entity != null)
                        _reelsGame.ReelEngine.SetVisible(entity, visible);
                }
            }
        }
    }
}
