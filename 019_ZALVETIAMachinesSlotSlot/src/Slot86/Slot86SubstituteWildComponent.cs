/*
 * Animates wild substitution after a winning spin. Run builds one timed sequence from the icon
 * lists that Slot86Helper.GetWildList returns. The sequence runs on a reused ActionActivator
 * driven by the game's frame pulse, and Run holds a reference on the awaiter until the sequence is
 * done. After its delay, each substitution swaps the stopped entity's icon for 29 and hides that
 * entity. ShowAllEntities is hooked to the Stopping state and makes every entity visible again.
 * Load must run before OnGameSceneLoaded, because OnGameSceneLoaded uses the stored resource
 * factory.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot65;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Machines;
using Evtero.Ext.Utils;
using System.Collections.Generic;
using Evtero.Fsm;
using Evtero.Entities;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{   
    class Slot86SubstituteWildComponent : SubstituteWildComponent, IRunnerComponent
    {
        private SceneObject _gameScene;
        private SceneObject _tarzan;
        private ActionActivator _actionActivator;

        const int WildDelay = 800;
        private IResourceFactory _resourceFactory;

        public override void Load(LoadContext context)
        {
            base.Load(context);

            if (context != null)
            {
                _gameScene = context.GameScene as SceneObject;
                _resourceFactory = context.ResourceFactory;
            }
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            // Without a tarzan_fly_holder, _tarzan stays null and GetTarzanAnim falls back to an
            // empty action.
            var tarzanHolder = scene.FindById<SceneObject>("tarzan_fly_holder");
            if(tarzanHolder != null)
            {
                _tarzan = _resourceFactory.Load<SceneObject>("tarzan_wild/scene.object");
                tarzanHolder.AddChild(_tarzan);
            }
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);
            _gameScene = null;
            _tarzan = null;
            _actionActivator = null;
        }

        public override void Initialize()
        {
            _reelsGame.GameLogic.Stopping.Entering += ShowAllEntities;

        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.Stopping.Entering -= ShowAllEntities;
            }
        }

        void ShowAllEntities()
        {
            if (_reelsGame == null || _reelsGame.ReelEngine == null || _reelsGame.ReelEngine.EntitiesEngine == null)
                return;
            
            var entities = _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array;
            foreach (var entity in entities)
                _reelsGame.ReelEngine.SetVisible(entity, true);
        }

        /// <summary>
        /// Creates the activator on first use and afterwards only swaps its action; _gameScene must
        /// already be set by Load.
        /// </summary>
        private ActionActivator GetActionActivator(AbstractAction action)
        {
            if (_actionActivator == null)
                _actionActivator = new ActionActivator(_gameScene.Game.FramePulse, action);
            else
                _actionActivator.Action = action;

            return _actionActivator;
        }

        private AbstractIntervalAction GetSubstituteAction(IconInfo icon, int delay)
        {
            var action = new EmptyIntervalAction();

            if (_reelsGame != null && _reelsGame.ReelEngine != null && _reelsGame.ReelEngine.EntitiesEngine != null)
            {
                // The draw id is read when the action is built, before the delay, and is passed to
                // SubstituteEntity only when the action begins.
                var drawId = _reelsGame.ReelEngine.GetStopedIconIndex(icon.ReelIndex, icon.LineIndex);

                action.Beginning += () =>
                {
                    _reelsGame.ReelEngine.SubstituteEntity(icon.ReelIndex, icon.LineIndex, drawId, 29);

                    var entity = _reelsGame.ReelEngine.GetStopedEntity(icon.ReelIndex, icon.LineIndex);
                    _reelsGame.ReelEngine.SetVisible(entity, false);
                };
            }

            // The returned step is the delay followed by the zero-length substitution, for example
            // 800 ms for each wild in the parallel stage.
            return new SequenceInterval(new TimedIntervalAction(new EmptyIntervalAction(), delay), action);            
        }

        private AbstractIntervalAction GetTarzanAnim(SceneObject holder, string stateName)
        {
            if (_tarzan == null || _tarzan.StateMachine == null)
                return new EmptyIntervalAction();

            var tarzanFlyState = _tarzan.StateMachine.FindStateById(stateName);
            if (tarzanFlyState != null)
            {
                // The state's EnterAction is used directly as a step in the sequence; a missing
                // state yields an empty step.
                return tarzanFlyState.EnterAction;
            }
            else
            {
                return new EmptyIntervalAction();
            }
        }                

        /// <summary>
        /// Timeline: for each icon of the second list, its wild animation plays, then a
        /// substitution delayed by 3000 ms, one icon after another. A 1300 ms pause follows. Next,
        /// the fly animation and an 800 ms delayed substitution for each icon of the first list run
        /// in parallel. A final 1000 ms pause ends the sequence. The fly animation is added only
        /// when the first list is not null.
        /// </summary>
        private AbstractIntervalAction CreateAnimationActions(List<IconInfo> wildIcons, List<IconInfo> tarzanIcons)
        {
            var actions = new List<AbstractIntervalAction>();
            var tarzanActions = new List<AbstractIntervalAction>();

            if (tarzanIcons != null)
            {                
                for (int i = 0; i < tarzanIcons.Count; i++)
                {
                    tarzanActions.Add(Slot86Helper.GetWildIconAnim(_reelsGame, tarzanIcons[i]));
                    tarzanActions.Add(GetSubstituteAction(tarzanIcons[i], 3000));
                }
            }
                        
            if (wildIcons != null)
            {               
                actions.Add(GetTarzanAnim(_tarzan, "fly"));
                for (int i = 0; i < wildIcons.Count; i++)
                {
                    actions.Add(GetSubstituteAction(wildIcons[i], WildDelay));
                }
            }

            tarzanActions.Add(new TimedIntervalAction(new EmptyIntervalAction(), 1300));
            tarzanActions.Add(new ParallelInterval(actions));
            tarzanActions.Add(new TimedIntervalAction(new EmptyIntervalAction(), 1000));
            return new SequenceInterval(tarzanActions);
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // With no win lines, no animation is built and the awaiter is left untouched.
            if (SpinResult.winLines.Count == 0)
                return;

            var wildIcons = Slot86Helper.GetWildList(SpinResult.viewReels, 16, 16);
            if (wildIcons == null)
                return;

            // AddRef comes only after both early returns, so every path that takes a reference
            // also starts the sequence whose Done releases it.
            awaiter.AddRef();

            var tarzanIcons = Slot86Helper.GetWildList(SpinResult.viewReels, 18, 26);

            // Arguments are passed by position: the list for 18 and 26 fills the first parameter
            // and drives the parallel fly stage, while the list for 16 drives the sequential
            // stage.
            var action = CreateAnimationActions(tarzanIcons, wildIcons);

            GetActionActivator(action).Start();

            // The add and remove delegates let the handler detach itself after it releases the
            // awaiter.
            EventUtils.SubscribeFireOnceEvent(
             a => action.Done += a,
             a => action.Done -= a,
             () => awaiter.Release()
            );
        }



    }
}
