using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot88
{
    internal class Slot88HorseAnimComponent : EnvironmentComponent,
        IRunnerComponent
    {
        /// <summary>
        /// Set by Run to whether freeSpins differs from totalFreeSpins, before Run's other early
        /// checks.
        /// </summary>
        private static bool _isContinuosFreeSpins;
        private IReelsConfig _reelConfig;
        private ResponseWrapper _responseWrapper;
        private BaseReelsGame _reelsGame;
        private Awaiter<bool> _animationAwaiter;
        private ActionActivator _iconsActivator;
        private Game _game;
        private FooterComponent _footer;
        private ContainerNode _freeSpinHolder;
        private AbstractNode _iconRendererObject;
        private AbstractNode _extraFreeSpin;
        /// <summary>
        /// Holds (reel, line, id) for each line-0 win cell in ascending grid-index order, cleared
        /// on each Run.
        /// </summary>
        private List<Tuple<int, int, int>> _findedScatterIcons = new List<Tuple<int, int, int>>();
        private GameComponent _gameScene;
        
        public Slot88HorseAnimComponent(FooterComponent footer)
        {
            _footer = footer;
        }

        /// <summary>
        /// The position math in MakeExtraFreeSpinAnimation reads both of these values.
        /// </summary>
        public override void ProcessEnvironment()
        {
            _reelConfig = MachineEnvironment.ReelEngine.ReelConfig;
            _iconRendererObject = (AbstractNode) MachineEnvironment.IconRenderObject;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            _responseWrapper = context.ResponseWrapper;
            _gameScene = context.GameScene;
            _game = context.Game;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Moves the scene's plus_one node under the footer's free-spin holder, so its position
            // can be set in holder-local space and the move action can fly it to the holder.
            _extraFreeSpin = _gameScene.FindById<AbstractNode>("plus_one");
            _extraFreeSpin.DrawOrder = 100;
            (_extraFreeSpin.Parent as ContainerNode).RemoveChild(_extraFreeSpin);
            _freeSpinHolder = _footer.Footer.SlotFooter.FreeSpinHolder;
            _freeSpinHolder.AddChild(_extraFreeSpin);

            InitHorseActions();
        }

        /// <summary>
        /// Runs once at initialize. For the sticky free-spin horse icon and for icon 0, the "anim"
        /// action is replaced by the parallel action that CollectParallelAction builds under the
        /// same id.
        /// </summary>
        private void InitHorseActions()
        {
            // init horse animation settings for action
            var stickyAnimation = _reelsGame.ReelEngine.IconModel.Icon(Slot88Constants.STICKY_HORSE_ID_DURING_FREE_SPINS);
            var animationSticky = stickyAnimation.CollectParallelAction(Slot88Constants.ANIMATION_ID);
            stickyAnimation.RemoveAction(Slot88Constants.ANIMATION_ID);
            stickyAnimation.AddAction(Slot88Constants.ANIMATION_ID, animationSticky);

            var simpleAnimation = _reelsGame.ReelEngine.IconModel.Icon(0);
            var animationSimple = simpleAnimation.CollectParallelAction(Slot88Constants.ANIMATION_ID);
            simpleAnimation.RemoveAction(Slot88Constants.ANIMATION_ID);
            simpleAnimation.AddAction(Slot88Constants.ANIMATION_ID, animationSimple);
        }

        public override void Unload(LoadContext context)
        {
            // Only detaches plus_one and keeps the reference, so Dispose can still dispose it.
            _freeSpinHolder?.RemoveChild(_extraFreeSpin); 
            _responseWrapper = null;
            _gameScene = null;
            _reelConfig = null;
            _iconRendererObject = null;
            _game = null;
            _iconsActivator?.Stop();
            _reelsGame = null;
            base.Unload(context);
        }

        public override void Dispose()
        {
            base.Dispose();

            _extraFreeSpin?.Dispose();
            _extraFreeSpin = null;
            _freeSpinHolder = null;
        }

        public void Run(Awaiter<bool> awaiter)
        {
            if (_responseWrapper == null)
            {
                return;
            }

            // For example, freeSpins 8 with totalFreeSpins 8 sets the flag to false and returns.
            _isContinuosFreeSpins = SpinResult.freeSpins != SpinResult.totalFreeSpins;
            // Exits without holding the awaiter unless there are win lines, free spins remain, the
            // flag is true and some win line has lineId 0.
            if (SpinResult.winLines.Count == 0 || SpinResult.freeSpins == 0 ||
                !_isContinuosFreeSpins ||
                !SpinResult.winLines.Exists(line => line.lineId == 0))
            {
                return;
            }

            _findedScatterIcons.Clear();
            var indexes = new List<int>();
            for (var i = 0; i < SpinResult.winLines.Count; i++)
            {
                if (SpinResult.winLines[i].lineId == 0)
                {
                    indexes.AddRange(SpinResult.winLines[i].icons);
                }
            }

            // Cells from every lineId 0 entry are merged and sorted so they play in grid order; a
            // cell listed by two such entries appears twice.
            indexes.Sort();
            FindScatterIcons(indexes, SpinResult.viewReels);

            _animationAwaiter = awaiter;
            _animationAwaiter.AddRef();

            _iconsActivator = new ActionActivator(_game.FramePulse,
                new SequenceInterval(MakeSequenceActions()));

            _iconsActivator.Action.Done += OnHorseActionsDone;
            _iconsActivator.Start();
        }

        /// <summary>
        /// Builds one ParallelInterval per cell, and Run wraps the list in a SequenceInterval so
        /// the cells play in turn. Ids 28 and 30 become 14 and ids 29 and 31 become 15, but only to
        /// pick the icon whose action length sets the wait.
        /// </summary>
        private List<AbstractIntervalAction> MakeSequenceActions()
        {
            var result = new List<AbstractIntervalAction>();

            foreach (var iconData in _findedScatterIcons)
            {
                var reel = iconData.Item1;
                var line = iconData.Item2;
                var iconId = iconData.Item3;
                if (iconId == Slot88Constants.CORRECT_HORSE_ICONS_VALUE ||
                    iconId == Slot88Constants.CORRECT_HORSE_ICONS_VALUE_DURING_FREE_SPINS)
                {
                    iconId = Slot88Constants.STICKY_HORSE_ID_DURING_FREE_SPINS;
                }

                if (iconId == Slot88Constants.MAX_BUTTERFLY_TRANSFORM_ID_TO_HORSE ||
                    iconId == Slot88Constants.MAX_BUTTERFLY_TRANSFORM_ID_TO_HORSE_BY_FREE_SPINS)
                {
                    iconId = Slot88Constants.SIMPLE_HORSE_ID_DURING_FREE_SPINS;
                }

                // The entity is fetched when the actions are built, not when they run.
                var entity = _reelsGame.ReelEngine.GetStopedEntity(reel, line);
                result.Add(new ParallelInterval(
                    new SequenceInterval(MakeExtraFreeSpinAnimation(reel, line)),
                    new ParallelInterval(new FuncIntervalAction(() =>
                        {
                            _reelsGame.ReelEngine.StartAnimation(entity, string.Empty);
                        }),
                        new EmptyIntervalAction((int) Math.Round(
                            BuildersHelper.CollectParallelAction(_reelsGame.ReelEngine.IconModel.Icon(iconId) as SceneObject, string.Empty).DurationInMilliseconds + Slot88Constants.EXTRA_HORSE_ANIMATION_DELAY))
                    ))
                );
            }

            return result;
        }

        /// <summary>
        /// Three steps in order: place plus_one over the cell, post its "anim" event while waiting
        /// EXTRA_FREE_SPIN_PAUSE_DURATION, then fly it to the holder in FLY_EXTRA_FREE_SPIN_TIME.
        /// </summary>
        private List<AbstractIntervalAction>MakeExtraFreeSpinAnimation(int reel, int line)
        {
            var result = new List<AbstractIntervalAction>();
            result.Add(new FuncIntervalAction(() =>
            {
                var position = new Vector2D(
                    _iconRendererObject.TransformModel.WorldTransform.Position.X + _reelConfig.SymbolSize.X * reel + _reelConfig.SymbolSize.X / 2f,
                    _iconRendererObject.TransformModel.WorldTransform.Position.Y + _reelConfig.SymbolSize.Y * line);
                _extraFreeSpin.TransformModel.Position = _freeSpinHolder.CalculateWorldToLocal(position);
            }));

            result.Add(new ParallelInterval(new FuncIntervalAction(() =>
                {
                    _extraFreeSpin.PostStateMachineEventAsync(Slot88Constants.ANIMATION_ID);
                })
                , new EmptyIntervalAction(Slot88Constants.EXTRA_FREE_SPIN_PAUSE_DURATION)
            ));

            var moveAction = new MoveToObjectV3(_extraFreeSpin, _freeSpinHolder)
            {
                DurationInMilliseconds = Slot88Constants.FLY_EXTRA_FREE_SPIN_TIME
            }.WithInterpolateFunction((a, b, f) => a + (b - a) * f);
            // After landing, the particles event fires and the footer count is parsed, incremented
            // and written back; int.Parse needs that text to be a plain integer.
            moveAction.Done += () =>
            {
                _extraFreeSpin.PostStateMachineEvent(Slot88Constants.PARTICLES_ANIMATION_ID);
                var freeSpins =
                    int.Parse(_footer.Footer.SlotFooter.FreeSpinsText.TextLineRenderer.Text);
                freeSpins++;
                _footer.Footer.SlotFooter.FreeSpinsText.TextRenderer.Text = freeSpins.ToString();
            };
            result.Add(moveAction);

            return result;
        }

        /// <summary>
        /// Detaches itself, drops the activator and releases the reference Run took so the waiting
        /// runner continues.
        /// </summary>
        private void OnHorseActionsDone()
        {
            _iconsActivator.Action.Done -= OnHorseActionsDone;
            _iconsActivator = null;

            _animationAwaiter.Release();
            _animationAwaiter = null;
        }

        /// <summary>
        /// Returns the flag from the latest Run call that got past the response check.
        /// </summary>
        public static bool GetFreeSpinsState()
        {
            return _isContinuosFreeSpins;
        }

        private void FindScatterIcons(List<int> indexes, List<List<int>> viewReels)
        {
            foreach (var index in indexes)
            {
                var line = (index / _reelConfig.ReelCount);
                var reel = (index % _reelConfig.ReelCount);
                _findedScatterIcons.Add(new Tuple<int, int, int>(reel, line, viewReels[line][reel]));
            }
        }
    }
}
