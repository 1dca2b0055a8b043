/*
 * Animates a progressive panel for a multi-engine slot, where each reel engine has its own list of
 * progressive symbol ids, with a matching empty symbol at the same index. IncrementProgress builds
 * one action list per call. For every progressive icon, the list plays the symbol's animation and
 * swaps it for its empty variant; 400 ms after the symbols start, flying animations run from
 * around each symbol to the panel's value icon. Texts and bars are then updated, and state events
 * are posted to the value icon and the prize frame. With skip enabled, Enabled and Disabled skip
 * messages bracket the run, and symbol animations still playing are stopped at the end. Initialize
 * caches the slot offsets, progress bars, sounds and videos these steps use.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events.SkipEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot122.ReferenceObjects;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Newtonsoft.Json;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Progressive
{
    internal class Slot122ProgressPanelView : ProgressPanelView
    {
        /// <summary>
        /// GetItemsCount's result is multiplied by this to give the number of flying animations for
        /// a symbol.
        /// </summary>
        private const int BatMultiplierCoefficient = 2;

        /// <summary>
        /// Progressive symbol ids per engine; _emptyIcons holds each one's empty variant at the
        /// same index, and GetIconAction and StopEntityAction rely on that pairing.
        /// </summary>
        private readonly List<List<int>> _progressIcons;
        private readonly List<List<int>> _emptyIcons;
        /// <summary>
        /// Start points generated for a symbol's centre, kept from the launch step of
        /// GetFlyBallAction to its stop step and removed after the stop.
        /// </summary>
        private readonly Dictionary<Vector2D, List<Vector2D>> _startPositions = new Dictionary<Vector2D, List<Vector2D>>();

        private MultiEngineMachineEnvironment _environment;

        private Vector2D[] _slotsPositions;
        /// <summary>
        /// Computed on first use by GetTargetPosition; a zero vector means it has not been computed
        /// yet.
        /// </summary>
        private Vector2D _targetPosition;

        private readonly Slot122MiceObjectsGenerator _positionsGenerator;
        private readonly Slot122ReferenceFlyingBatComponent _animComponent;
        private List<ProgressBarNode> _progressBarCollection;

        private SoundPlayerNode _progressiveSymbolSound;
        private SoundPlayerNode _flyingBatSound;

        private List<VideoSpriteNode> _videos;

        private bool _isSkipEnabled;

        protected override string PrizeName => "prize_frame";

        protected override string CoinsTextName => "totalwin_txt_top";
        protected override string ValueTextName => "totalwin_txt_bot";
        protected override string ValueIconName => "bat_circle";


        public Slot122ProgressPanelView(
            Slot122ReferenceFlyingBatComponent animComponent,
            IEventAggregator eventAggregator,
            List<List<int>> progressIcons,
            List<List<int>> emptyIcons
        )
            : base(eventAggregator)
        {
            _positionsGenerator = new Slot122MiceObjectsGenerator();
            _animComponent = animComponent;
            _progressIcons = progressIcons;
            _emptyIcons = emptyIcons;
        }
        /// <summary>A skip may cut the growth's animation short (the skip events sent around it), as 117's panel does.</summary>
        public Slot122ProgressPanelView WithSkipAnimation()
        {
            _isSkipEnabled = true;
            return this;
        }

        public override void Initialize(ProgressPanelViewParameters parameters)
        {
            base.Initialize(parameters);
            // The rest of the view uses the environment only as a multi-engine one, for its
            // engines, icon models and scenes.
            _environment = parameters.MachineEnvironment as MultiEngineMachineEnvironment;

            // Each engine's slot node is found as "slot_{i}", and its position becomes the offset
            // added to that engine's icon positions.
            _slotsPositions = new Vector2D[_environment.MultiReelEngines.EnginesCount];
            for (var i = 0; i < _environment.EnginesCount; ++i)
            {
                var node = _environment.SlotScene.BfSearch<AbstractNode>($"slot_{i}");
                _slotsPositions[i] = node.TransformModel.Position;
            }
         
            // Every node with this id is a bar, and each one gets the same values.
            _progressBarCollection = Panel.FindAllById<ProgressBarNode>("progress_box");

            // Each sound is the first child of its holder node.
            _progressiveSymbolSound = _environment.SoundsScene.BfSearch<ControlNode>("progression_symbol").GetChildren().FirstOrDefault() as SoundPlayerNode;
            _flyingBatSound = _environment.SoundsScene.BfSearch<ControlNode>("progression_flight").GetChildren().FirstOrDefault() as SoundPlayerNode;
            
            _videos = _environment.SlotScene.FindByType<VideoSpriteNode>();
        }

        public override void InitProgress(int value, int size, double coins)
        {
            // The bars' maximum is size + 1, so a full panel (value == size) stays one step below
            // the maximum. Example: value 3 and size 5 set every bar to the range 0 to 6 at 3.
            SetProgressValue(0, value, size + 1);
            SetCoinsTexts(coins);
            InitializeVideos();
        }
        private void SetCoinsTexts(double coins)
        {
            string text = coins.ToCommaSeparatedStringWithFractional();
            ValueTxt.GetFormattedTextLine().Text = text;
            CoinsTxt.GetFormattedTextLine().Text = text;
        }
        private void SetProgressValue(float min, float curr, float max)
        {
            foreach (var progressBar in _progressBarCollection)
            {
                progressBar.Numeric.SetValues(min, curr, max);
            }
        }
        public override Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons)
        {
            // GetIconAction fills _animEntities while the list is built, so it is cleared first,
            // and the final stop steps act only on this call's symbols.
            _animEntities.Clear();
            var actions = new List<AbstractIntervalAction>();

            AbstractIntervalAction disableSkipAction = null;
            int i = 0;
            // The inner loop advances i over every icon, so this body runs once for a non-empty
            // list and not at all for a null or empty one.
            while (icons != null && i < icons.Count)
            {
                if (i==0)
                {
                    // Sent once, before the first animation; with skip enabled, Enabled follows,
                    // and Disabled is kept for the end of the list.
                    actions.Add(new FuncIntervalAction(() => _eventAggregator.SendMessageAsync(new PopupIsOpened())));
                    if (_isSkipEnabled)
                    {
                        actions.Add(new FuncIntervalAction(() => _eventAggregator.SendMessageAsync<Enabled>()));
                        disableSkipAction = new FuncIntervalAction(() => _eventAggregator.SendMessageAsync<Disabled>());
                    }
                }


                var simultaneousActions = new List<AbstractIntervalAction>();
                var startMicePosition = new List<AbstractIntervalAction>();
                var flyBallActions = new List<AbstractIntervalAction>();


                for (int j = 0; j < icons.Count; j++)
                {
                    // The sounds are queued once, ahead of the first icon's actions, so each plays
                    // once per call, however many icons there are.
                    if (j == 0)
                    {
                        startMicePosition.Add(new FuncIntervalAction(() => _progressiveSymbolSound.Play()));
                        flyBallActions.Add(new FuncIntervalAction(() => _flyingBatSound.Play()));
                    }

                    var iconData = icons[i];
                    // The engine is the first one whose progressive list holds the icon's drawable
                    // id, or engine 0 if none does.
                    var engineId = GetEngineIndex(iconData.DrawableIndex);

                    startMicePosition.Add(GetIconAction(_environment.MultiReelEngines.ReelEngines[engineId], engineId, iconData));
                    flyBallActions.Add(GetFlyBallAction(_environment.MultiReelEngines.ReelEngines[engineId], iconData, engineId));

                    ++i;
                }
                // Symbol animations start at once and the flights begin 400 later, so the two
                // overlap; the group ends when its longest action ends.
                simultaneousActions.Add(new ParallelInterval(new AbstractIntervalAction[]
                    {
                        new ParallelInterval(startMicePosition),
                        new SequenceInterval(new EmptyIntervalAction(400), new ParallelInterval(flyBallActions))
                    })
                );

                actions.Add(new ParallelInterval(simultaneousActions));

                // A full panel (value equals size) gets "big_win" on the value icon and "anim"
                // otherwise; for a full panel the prize "win" below is skipped, and the list
                // instead waits on the prize's "big_win" after the loop.
                actions.Add(new FuncIntervalAction(() => 
                    (ValueIcon as AbstractNode)
                    .PostStateMachineEvent(value == size ? "big_win" : "anim")
                ));

                // The texts and bars change only after every animation in the group has ended.
                actions.Add(new FuncIntervalAction(() => SetCoinsTexts(coins)));
                actions.Add(new FuncIntervalAction(() => SetProgressValue(0, value, size + 1)));
                actions.Add(new FuncIntervalAction(() => 
                {
					if (value != size)
					{
						Prize.PostStateMachineEvent("win");
					}

				}));
            }

            // This also runs with no icons, so a full panel still plays the prize's big win.
            if (value == size)
            {
                actions.Add(Prize.PostStateMachineEventAndWait("big_win"));
            }

            if (disableSkipAction != null)
            {
                // Select is enumerated here, after GetIconAction has filled _animEntities, so
                // every started symbol gets its own stop step at this point in the list.
                actions.AddRange(_animEntities.Select(entity => StopEntityAction(entity)));
                actions.Add(disableSkipAction);

                // Only on a full panel, and only in the skip-enabled path, is a second
                // PopupIsOpened sent and the videos deinitialized; InitProgress initializes them
                // again.
                if (value == size)
                {
                    actions.Add(new FuncIntervalAction(() => _eventAggregator.SendMessageAsync(new PopupIsOpened())));
                    actions.Add(DeinitializeVideos());
                }
            }

            // Keeps the launcher's list non-empty when there are no icons and the panel is not
            // full.
            if (actions.Count == 0)
            {
                actions.Add(new EmptyIntervalAction(0));
            }
            
            return ActionLauncher.StartActionsAsync(actions);
        }

        private AbstractIntervalAction DeinitializeVideos()
        {
            return new FuncIntervalAction(() =>
            {
                if (_videos == null)
                {
                    return;
                }
                foreach (var video in _videos)
                {
                    video.Visible = false;
                    video.Active = false;
                    video.Deinitialize();
                }
            });
        }
        /// <summary>
        /// Turns on only videos not yet initialized, so repeated calls leave running videos alone.
        /// </summary>
        public void InitializeVideos()
        {
            if (_videos == null)
            {
                return;
            }

            foreach (var video in _videos)
            {
                if (!video.IsInitialized)
                {
                    video.Initialize();
                    video.Active = true;
                    video.Visible = true;
                }
            }
        }

        /// <summary>
        /// Builds a step that stops a symbol's sound and animation; a null entity gives a no-op.
        /// </summary>
        private AbstractIntervalAction StopEntityAction(Entity entity)
        {
            if (entity == null)
            {
                return new EmptyIntervalAction(0);
            }

            return new FuncIntervalAction(() => 
            {
                var drawableIndex = _environment.MultiReelEngines.ReelEngines[0].EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                var iconId = entity.Get<int>(drawableIndex);
                var engineId = GetEngineIndex(iconId);
                // GetEngineIndex returns 0 for an id in no progressive list, so this check catches
                // an empty variant, and the loop recovers its engine and progressive id by their
                // shared index. Example: if the id is _emptyIcons[1][2], engine 1 and
                // _progressIcons[1][2] are used.
                if (_progressIcons[engineId].IndexOf(iconId) == -1)
                {
                    // The symbol may already be replaced with its empty variant: map it back.
                    for (var e = 0; e < _emptyIcons.Count; ++e)
                    {
                        var emptyIndex = _emptyIcons[e].IndexOf(iconId);
                        // The bounds checks skip an empty id whose index has no progressive
                        // counterpart; if nothing matches, engine 0 and the id as read are used.
                        if (emptyIndex != -1 && e < _progressIcons.Count && emptyIndex < _progressIcons[e].Count)
                        {
                            engineId = e;
                            iconId = _progressIcons[e][emptyIndex];
                            break;
                        }
                    }
                }
                _environment.MultiReelEngines.ReelEngines[engineId].IconModel.GetIconSound(iconId)?.Stop();
                _environment.MultiReelEngines.ReelEngines[engineId].StopAnimation(entity, string.Empty);
            });
        }
        private AbstractIntervalAction GetFlyBallAction(ReelEngine engine, IconIndex icon, int engineId)
        {
            // An icon with no stopped entity at its reel and line gets a no-op.
            var entity = engine.GetStopedEntity(icon.Reel, icon.Line);
            if (entity != null)
            {
                return new SequenceInterval(new AbstractIntervalAction[]
                    {
                        new FuncIntervalAction(() =>
                        {
                            // Example: a symbol at index 2 in its engine's progressive list gives
                            // (2 + 1) * 2 = 6 flights; an id not in the list gives 0.
                            var itemsCount = GetItemsCount(icon, engineId)*BatMultiplierCoefficient;
                            
                            var position = GetIconPosition(engine, entity, engineId);
                            var startPositions = _positionsGenerator.GenerateMiceStartPositions(position, engine.InternalConfig.SymbolSize, itemsCount);

                            // If start points for this centre are already stored, the newly
                            // generated ones are dropped and the stored ones are reused.
                            if (!_startPositions.ContainsKey(position))
                            {
                                _startPositions.Add(position, startPositions);
                            }

                            foreach (var startPosition in _startPositions[position])
                            {
                                // Engines other than 0 pass 250 as the last argument; engine 0
                                // passes 0.
                                _animComponent.StartAnimation(position, startPosition, GetTargetPosition(), engineId != 0 ? 250 : 0);
                            }
                        }),
                        new EmptyIntervalAction(1000),
                        new FuncIntervalAction(() =>
                        {
                            // Stops the flights launched 1000 earlier, finding their start points
                            // by recomputing the same centre as the key, then drops the stored
                            // entry.
                            var position = GetIconPosition(engine, entity, engineId);
                            foreach (var startPosition in _startPositions[position])
                            {
                                _animComponent.StopAnimation(position, startPosition, GetTargetPosition());
                            }
                            _startPositions.Remove(position);
                        })
                    }
                );
            }
            return new EmptyIntervalAction(0);
        }
        private AbstractIntervalAction GetIconAction(ReelEngine engine, int engineId, IconIndex iconData)
        {
            var entity = engine.GetStopedEntity(iconData.Reel, iconData.Line);

            if (entity != null)
            {
                _animEntities.Add(entity);
                // The wait is the duration of the icon's action under the "" key in its engine's
                // icon model.
                var duration = _environment.MultiIconModels[engineId]
                    .Icon(iconData.DrawableIndex)
                    .GetActions()[string.Empty]
                    .DurationInMilliseconds;
                // The drawable component index is taken from engine 0 and used for entities of any
                // engine.
                var drawableIndex = _environment.MultiReelEngines.ReelEngines[0].EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
                return new SequenceInterval(new AbstractIntervalAction[]
                    {
                        new FuncIntervalAction(() =>
                        {
                            _environment.MultiReelEngines.ReelEngines[engineId].StartAnimation(entity, string.Empty);
                        }),
                        new EmptyIntervalAction(duration),
                        new FuncIntervalAction(() =>
                        {
                            _environment.MultiReelEngines.ReelEngines[engineId].StopAnimation(entity, string.Empty);
                        }),
                        new FuncIntervalAction(() =>
                        {
                            // Swaps the symbol for the empty variant at the same index; an id not
                            // in the list falls back to the empty variant at index 0.
                            var progresIconIndex = _progressIcons[engineId].IndexOf(iconData.DrawableIndex);
                            if (progresIconIndex == -1)
                            {
                                progresIconIndex = 0;
                            }
                            entity.Set(drawableIndex, _emptyIcons[engineId][progresIconIndex]);
                        })
                    }
                );
            }

            return new EmptyIntervalAction(0);
        }

        private int GetEngineIndex(int iconId)
        {
            // Returns the first engine whose list holds the id; an unknown id maps to engine 0.
            for (var i = 0; i < _progressIcons.Count; ++i)
            {
                if (_progressIcons[i].IndexOf(iconId) != -1)
                {
                    return i;
                }
            }

            return 0;
        }
        private int GetItemsCount(IconIndex icon, int engineId)
        {
            var id = _progressIcons[engineId].IndexOf(icon.DrawableIndex);
            if (id == -1)
            {
                return 0;
            }
            return id + 1;
       }

        private Vector2D GetTargetPosition()
        {
            // Cached after first use as the value icon's position plus the progress bar holder's
            // position; while that sum is zero, it is recomputed on each call.
            if (_targetPosition.X == 0 && _targetPosition.Y == 0)
            {
                _targetPosition = (ValueIcon as AbstractNode).TransformModel.Position + _environment.SlotScene.BfSearch<AbstractNode>("progress_bar_holder").TransformModel.Position;
            }

            return _targetPosition;
        }

        private Vector2D GetIconPosition(ReelEngine engine, Entity entity, int engineId)
        {
            // Example: slot offset (100, 0), icon position (30, 60) and symbol size (120, 80) give
            // (190, 100), the symbol's centre shifted by its slot's offset.
            var shift = _slotsPositions[engineId];

            var iconPosition = entity.Get<Vector2D>(engine.EntitiesEngine.GetComponentIndex(ComponentNames.Position));
            var result = shift + iconPosition;
            result.X += engine.ReelConfig.SymbolSize.X / 2;
            result.Y += engine.ReelConfig.SymbolSize.Y / 2;
            return result;
        }
    }
}
