/*
 * Plays the butterfly transformation on stopped reels. Run scans the visible symbol grid for ids
 * above MAX_SIMPLE_ICON_ID and builds one timed action chain per such cell, and the runner's
 * awaiter is held until the whole sequence ends. All chains run in parallel. Each chain starts its
 * icon animation, later substitutes the cell from MAX_SIMPLE_ICON_ID to the id given by
 * CorrectIconId, stops the substitute entities' animations, and finally writes that id into the
 * original entity. Load stores the reels game and scene that Initialize and Run read, and Unload
 * clears them and stops any running sequence.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Index = Evtero.Entities.Index;

namespace ZALVETIA.Machines.Slot.Slot.Slot88
{
    internal class Slot88ButterflyAnimComponent : SlotComponent,
        IRunnerComponent
    {
        /// <summary>
        /// Cells found by the latest FindIconsData call, cleared and refilled on each Run. The
        /// queued closures read it by index, so it must not change while a sequence runs.
        /// </summary>
        private List<IconData> _iconsData = new List<IconData>();
        private GameComponent _gameScene;
        private ResponseWrapper _responseWrapper;
        private BaseReelsGame _reelsGame;
        private Game _game;
        /// <summary>
        /// Component index of the drawable id, resolved in Initialize only when a reel engine
        /// exists; the last step of each cell chain writes the mapped icon id through it.
        /// </summary>
        private Index _drawableIndex;
        private ActionActivator _iconsActivator;
        /// <summary>
        /// Gets an extra reference in Run and is released in OnButterflyActionDone, so the caller
        /// waits for the animation to finish.
        /// </summary>
        private Awaiter<bool> _butterflyAwaiter;
        /// <summary>
        /// Optional scene node; when it is absent, the sound step is left out of the sequence.
        /// </summary>
        private AbstractNode _butterflySound;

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
            if (_reelsGame.ReelEngine != null)
            {
                _drawableIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            }
            _butterflySound = _gameScene.FindById<AbstractNode>("butterfly_sound");
        }

        public override void Unload(LoadContext context)
        {
            _butterflySound = null;
            _responseWrapper = null;
            _gameScene = null;
            _drawableIndex = new Index();
            _game = null;
            _reelsGame = null;

            if (_iconsActivator != null)
            {
                _iconsActivator.Stop();
            }

            base.Unload(context);
        }

        /// <summary>
        /// Returns without touching the awaiter when there is no response or no butterfly cell, so
        /// the caller is not held in those cases.
        /// </summary>
        public void Run(Awaiter<bool> awaiter)
        {
            if (_responseWrapper == null)
            {
                return;
            }

            FindIconsData(SpinResult.viewReels);

            if (_iconsData.Count == 0)
            {
                return;
            }

            _butterflyAwaiter = awaiter;
            _butterflyAwaiter.AddRef();

            _iconsActivator = new ActionActivator(_game.FramePulse,
                new SequenceInterval(CreateStartButterflyActions()));

            _iconsActivator.Start();
            _iconsActivator.Action.Done += OnButterflyActionDone;
        }

        /// <summary>
        /// Detaches itself, drops the activator and releases the reference Run took, letting the
        /// waiting runner continue.
        /// </summary>
        private void OnButterflyActionDone()
        {
            _iconsActivator.Action.Done -= OnButterflyActionDone;
            _iconsActivator = null;

            _butterflyAwaiter.Release();
            _butterflyAwaiter = null;
        }

        private void FindIconsData(List<List<int>> viewReels)
        {
            _iconsData.Clear();

            for (int line = 0; line < viewReels.Count; line++)
            {
                for (int reel = 0; reel < viewReels[line].Count; reel++)
                {
                    if (viewReels[line][reel] > Slot88Constants.MAX_SIMPLE_ICON_ID)
                    {
                        _iconsData.Add(new IconData
                        {
                            Id = viewReels[line][reel],
                            Reel = reel,
                            Line = line,
                            Entity = _reelsGame.ReelEngine.GetStopedEntity(reel, line)
                        });
                    }
                }
            }
        }

        private AbstractIntervalAction CreateStartButterflyActions()
        {
            var actions = new List<AbstractIntervalAction>();

            if (_butterflySound != null)
            {
                actions.Add(new FuncIntervalAction(() => { _butterflySound.PostStateMachineEventAsync("play"); }));
            }

            for (int i = 0; i < _iconsData.Count; i++)
            {
                // Copies the loop counter so each closure keeps its own cell index; the for
                // variable is shared across iterations and would read _iconsData.Count by the time
                // the actions run.
                var j = i;
                // Every cell takes its wait from the MAX_SIMPLE_ICON_ID icon's unnamed action, not
                // from its own id. With a 2000 ms action and a WAIT_ANIMATION_DURATION of 1100,
                // the substitution fires 900 ms in and the final id write happens at 2000 ms.
                var duration =
                    _reelsGame.ReelEngine.IconModel.Icon(Slot88Constants.MAX_SIMPLE_ICON_ID)
                        .GetActions()[
                            string.Empty].DurationInMilliseconds;

                actions.Add(new FuncIntervalAction(() =>
                {
                    _reelsGame.ReelEngine.StartAnimation(_iconsData[j].Entity, string.Empty);
                }));

                actions.Add(new SequenceInterval(
                    new EmptyIntervalAction(duration - Slot88Constants.WAIT_ANIMATION_DURATION),
                    new FuncIntervalAction(() =>
                    {
                        _reelsGame.ReelEngine.SubstituteEntity(_iconsData[j].Reel, _iconsData[j].Line,
                            Slot88Constants.MAX_SIMPLE_ICON_ID, CorrectIconId(_iconsData[j].Id), true);
                    }),
                    new FuncIntervalAction(() =>
                    {
                        // Stops animation on every entity carrying the substitute marker, not only
                        // the one just substituted for this cell.
                        Index substituteMarkerIndex =
                            _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(
                                SubstituteSystem.SubstituteMarker);
                        Filter substituteMarker =
                            _reelsGame.ReelEngine.EntitiesEngine.GetFilterByIndex(substituteMarkerIndex);
                        var entities =
                            _reelsGame.ReelEngine.EntitiesEngine.GetEntities(substituteMarker);
                        foreach (var entity in entities.Array)
                        {
                            _reelsGame.ReelEngine.StopAnimation(entity);
                        }
                    }),
                    new EmptyIntervalAction(Slot88Constants.WAIT_ANIMATION_DURATION),
                    new FuncIntervalAction(() =>
                    {
                        // Writes the mapped id into the original stopped entity so the cell keeps
                        // showing it after the substitute entities are removed.
                        _iconsData[j].Entity.Set(_drawableIndex, CorrectIconId(_iconsData[j].Id));
                    })
                ));
            }

            // The sound and all cell chains run in parallel; only after the longest one ends are
            // all substitute-marked entities removed.
            return new SequenceInterval(
                new ParallelInterval(actions),
                new FuncIntervalAction(() => { _reelsGame.ReelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker); })
            );
        }

        /// <summary>
        /// Maps a butterfly id to the id it shows. Ids 17 to 27 lose 15 (20 gives 5), 28 and 29
        /// lose 28 (29 gives 1), and any other id loses 16 (30 and 31 give 14 and 15).
        /// </summary>
        private int CorrectIconId(int oldID)
        {
            int correctID = 0;

            if (oldID > Slot88Constants.MAX_SIMPLE_ICON_ID &&
                oldID < Slot88Constants.MIN_BUTTERFLY_TRANSFORM_ID_TO_HORSE)
            {
                correctID = oldID - Slot88Constants.CORRECT_SIMPLE_ICON_VALUE;
            }
            else if (oldID > Slot88Constants.MAX_BUTTERFLY_TRANSFORM_ID &&
                oldID < Slot88Constants.MIN_BUTTERFLY_TRANSFORM_ID_TO_HORSE_BY_FREE_SPINS)
            {
                correctID = oldID - Slot88Constants.CORRECT_HORSE_ICONS_VALUE;
            }
            else
            {
                correctID = oldID - Slot88Constants.MAX_SIMPLE_ICON_ID;
            }

            return correctID;
        }
    }
}
