/*
 * After a spin with winning lines, plays a musketeer shooting sequence that replaces the wild
 * icons found on view with a substitute icon. MusketeerHelper.GetWildList supplies those icons for
 * the configured icon range. They are split into volleys of _shotPeriod icons. In each volley the
 * musketeer animation runs in parallel with delayed substitutions, and a final show animation ends
 * the sequence. Run holds the awaiter until the action's Done fires, through a reused frame-driven
 * activator. Hidden entities become visible again when the game enters Stopping and when free
 * spins end.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using MinigameEngine;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext.Utils;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
    internal class Slot65SubstituteWildComponent : SubstituteWildComponent, IMusketeerType, IRunnerComponent, IListener<ReelsEngine.EventArgs.FreeSpins.End>
    {
        private GameComponent _gameScene;
        private AbstractNode _holder;

        private readonly int _substitudeIconId;
        /// <summary>
        /// Icons per volley; must be positive, since a zero throws on the modulo once a second icon
        /// is processed.
        /// </summary>
        private readonly int _shotPeriod;
        private ActionActivator _actionActivator;
        private MusketeerComponent _musketeerComponent;
        private FooterComponent _footerComponent;

        private const int WILD_ICON_START_ID = 15;
        private const int WILD_ICON_END_ID = 19;
        private const int WILD_DELAY = 1100;

        public Slot65SubstituteWildComponent(MusketeerComponent musketeerComponent, FooterComponent footerComponent,
            int substituteId, int shotPeriod)
        {
            _substitudeIconId = substituteId;
            _shotPeriod = shotPeriod;
            _musketeerComponent = musketeerComponent;
            _footerComponent = footerComponent;
        }

        public MusketeerType GetMusketeerType()
        {
            return MusketeerType.Athos;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            if (context != null)
            {
                _gameScene = context.GameScene;
            }
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            // The listener added here is removed in Unload.
            MachineEnvironment.EventAggregator.AddListener(this);
            _holder = scene.FindById<AbstractNode>(MusketeerHelper.MUSKETEER_HOLDER_NAME);
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);
            _gameScene = null;
            _holder = null;
            _actionActivator = null;
            _musketeerComponent = null;
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        public override void Initialize()
        {
            // Each time game logic enters Stopping, every entity is made visible again, undoing
            // hides left by substitutions.
            _reelsGame.GameLogic.Stopping.Entering += ShowAllEntities;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();

            if (_reelsGame?.GameLogic != null)
            {
                _reelsGame.GameLogic.Stopping.Entering -= ShowAllEntities;
            }
        }

        public void Handle(ReelsEngine.EventArgs.FreeSpins.End e)
        {
            RemoveMusketeer();
        }

        private void ShowAllEntities()
        {
            if (_reelsGame == null || _reelsGame.ReelEngine == null || _reelsGame.ReelEngine.EntitiesEngine == null)
            {
                return;
            }

            foreach (var ent in _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array)
            {
                _reelsGame.ReelEngine.SetVisible(ent, true);
            }
        }

        /// <summary>
        /// One activator is kept; later calls replace its action instead of creating a new
        /// activator.
        /// </summary>
        private ActionActivator GetActionActivator(AbstractAction action)
        {
            if (_actionActivator == null)
            {
                _actionActivator = new ActionActivator(_gameScene.Game.FramePulse, action);
            }
            else
            {
                _actionActivator.Action = action;
            }

            return _actionActivator;
        }

        private AbstractIntervalAction GetSubstituteAction(IconInfo icon)
        {
            EmptyIntervalAction substituteAction = new EmptyIntervalAction();

            if (_reelsGame != null && _reelsGame.ReelEngine != null && _reelsGame.ReelEngine.EntitiesEngine != null)
            {
                // The draw index is read when the action is built, before the delay, and is the
                // one passed to the substitution.
                var drawId = _reelsGame.ReelEngine.GetStopedIconIndex(icon.ReelIndex, icon.LineIndex);

                // Runs when this action begins, that is, after the preceding delay in the
                // sequence; the substituted cell is then hidden.
                substituteAction.Beginning += () =>
                {
                    _reelsGame.ReelEngine.SubstituteEntity(icon.ReelIndex, icon.LineIndex, drawId, _substitudeIconId);
                    var entity = _reelsGame.ReelEngine.GetStopedEntity(icon.ReelIndex, icon.LineIndex);
                    _reelsGame.ReelEngine.SetVisible(entity, false);
                };
            }

            var delayAction = new TimedIntervalAction(new EmptyIntervalAction(), WILD_DELAY);

            return new SequenceInterval(delayAction, substituteAction);
        }

        /// <summary>
        /// Example with _shotPeriod 2 and five icons: volleys [anim, i0, i1], [anim, i2, i3],
        /// [anim, i4], then the show animation.
        /// </summary>
        private AbstractIntervalAction CreateAnimationActions(List<IconInfo> icons)
        {
            var shootActions = new List<AbstractIntervalAction>();
            var shotList = new List<AbstractIntervalAction>();

            shootActions.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.ANIM_STATE_NAME));

            for (var i = 0; i < icons.Count; i++)
            {
                if (i > 0 && i % _shotPeriod == 0)
                {
                    shotList.Add(new ParallelInterval(shootActions));
                    shootActions.Clear();
                    shootActions.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.ANIM_STATE_NAME));
                }

                shootActions.Add(GetSubstituteAction(icons[i]));
            }

            // The list always holds at least the musketeer animation here, so the last volley is
            // always added.
            if (shootActions.Count > 0)
            {
                shotList.Add(new ParallelInterval(shootActions));
            }

            shotList.Add(MusketeerHelper.GetMusketeerAnim(_holder, MusketeerHelper.SHOW_STATE_NAME));

            return new SequenceInterval(shotList);
        }

        public void Run(ReelsEngine.Awaiter<bool> awaiter)
        {
            // Returning before AddRef leaves the awaiter untouched, so the caller is not held.
            if (SpinResult.winLines.Count == 0)
            {
                return;
            }

            var wilds = MusketeerHelper.GetWildList(SpinResult.viewReels, WILD_ICON_START_ID, WILD_ICON_END_ID);

            if (wilds.Count == 0)
            {
                return;
            }

            _footerComponent.Footer.ToBusySpin();

            // AddRef happens before the action starts, so the awaiter stays held until Done
            // releases it.
            awaiter.AddRef();

            var action = CreateAnimationActions(wilds);

            GetActionActivator(action).Start();

            // The handler detaches itself after the first Done, so Release runs once per Run.
            EventUtils.SubscribeFireOnceEvent(h => action.Done += h, h => action.Done -= h, () => awaiter.Release());
        }

        private void RemoveMusketeer()
        {
            // Runs only when the current musketeer matches this component's type.
            if (_musketeerComponent.CurrentMusketeer == GetMusketeerType())
            {
                if (_actionActivator != null)
                {
                    _actionActivator.Stop();
                    _actionActivator = null;
                }

                if (_holder != null)
                {
                    _holder.RemoveAllChildren(ComponentRemoveMode.Dispose);
                }

                _musketeerComponent.OnMusketeerRemoved(GetMusketeerType());
                // Substitutes are removed before visibility is restored, so the original entities
                // show again.
                RemoveSubstitutes();
                ShowAllEntities();
            }
        }
    }
}
