/*
 * Expands reels when a spin stops with symbols other than a filler id in the top rows of the
 * result, and puts them back before the next spin. ExpandableReelOperation decides whether the
 * feature fires, counts the extra rows of each reel and turns row counts into render positions.
 * The reel engine applies those positions through its render system. The stop action runs the
 * normal stop, then plays flying and shake effects alongside a timed scene and reel rescale, and
 * updates the positions last; the start spin action restores base scales and positions before the
 * base spin. The regular, free spin and scatter components wire these actions up with the same
 * settings.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.NoWinLines.Animations;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.ReelsEffects;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot135.ReferenceAnimathion;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.Systems;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot146.ExpandableReel
{
    /// <summary>
    /// Reel engine that keeps a handle on its render system, so the stop and start actions can move
    /// the visible window of each reel by setting VisibleEntitiesPositions.
    /// </summary>
    internal class ExpandableReelReelEngine : ReelEngine
    {
        /// <summary>
        /// Assigned only in CreateRenderSystem, so it is null until that has run.
        /// </summary>
        private ExpandableReelUpdateRenderSystem _renderSystem;

        /// <summary>
        /// Rows a reel shows before any expansion; every reel starts at this count.
        /// </summary>
        private readonly int _simpleLineCount;

        private readonly IExpandableReelOperation _operation;

        /// <summary>
        /// Subtracted from every computed Y position, in the same units as SymbolSize.Y.
        /// </summary>
        private readonly int _reelOffset;

        /// <summary>
        /// The actions cast the engine to this type to reach the render system through this
        /// property.
        /// </summary>
        public ExpandableReelUpdateRenderSystem GetRenderSystem => _renderSystem;

        public ExpandableReelReelEngine(Game game,
                IReelsIconsObject iconRenderObject,
                IReelsIconsObject animIconRenderObject,
                IIconModel iconModel,
                IReelsConfig config,
                IIconEnumerator iconEnumerator,
                IExpandableReelOperation operation,
                int simpleLineCount,
                int reelOffset,
                bool fixFirstLineShift = false)
            : base(game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
        {
            _simpleLineCount = simpleLineCount;
            _operation = operation;
            _reelOffset = reelOffset;
        }

        public override ReelEngine Initialize()
        {
            // The next line needs _renderSystem, which only CreateRenderSystem assigns, so that
            // must have run by the end of base.Initialize.
            base.Initialize();
            _renderSystem.VisibleEntitiesPositions = _operation.ChangeVisibleEntites(DefaultVisiblePosition(), ReelConfig.LineCount, ReelConfig.SymbolSize, _reelOffset);
            return this;
        }

        /// <summary>
        /// Maps each reel index from 0 to ReelCount-1 to _simpleLineCount; with 5 reels and 3 rows
        /// that is {0:3, 1:3, 2:3, 3:3, 4:3}. The keys run from zero without gaps, which
        /// ChangeVisibleEntites relies on.
        /// </summary>
        public Dictionary<int, int> DefaultVisiblePosition()
        {
            var indexes = new Dictionary<int, int>();
            for (var i = 0; i < ReelConfig.ReelCount; i++)
            {
                indexes.Add(i, _simpleLineCount);
            }
            return indexes;
        }

        protected override UpdateRenderSystem CreateRenderSystem()
        {
            // The created system is also kept in a field, so GetRenderSystem can return it later.
            _renderSystem = new ExpandableReelUpdateRenderSystem(EntitiesEngine, IconModel, IconRenderObject, AnimationIconRenderObject, EntityComponents);
            return _renderSystem;
        }
    }

    /// <summary>
    /// Builds the expandable engine from the machine environment and passes the operation, row
    /// count, offset and first-line shift flag through to it.
    /// </summary>
    internal class ExpandableReelReelEngineComponent : ReelEngineComponentBase
    {
        private readonly IExpandableReelOperation _operation;

        private readonly int _simpleLineCount;

        private readonly int _reelOffset;

        public ExpandableReelReelEngineComponent(IExpandableReelOperation operation,
                int simpleLineCount,
                int reelOffset,
                bool fixFirstLineShift)
            : base(fixFirstLineShift)
        {
            _operation = operation;
            _simpleLineCount = simpleLineCount;
            _reelOffset = reelOffset;
        }

        protected override ReelEngine CreateReelEngine()
        {
            return new ExpandableReelReelEngine(Game,
                MachineEnvironment.IconRenderObject,
                MachineEnvironment.AnimIconRenderObject,
                MachineEnvironment.IconModel,
                MachineEnvironment.ReelConfig,
                MachineEnvironment.IconEnumerator,
                _operation,
                _simpleLineCount,
                _reelOffset,
                FixFirstLineShift);
        }
    }

    /// <summary>
    /// When the result qualifies, appends the expansion sequence after the normal reel stop and
    /// wraps it in popup opened and closed events.
    /// </summary>
    internal class ExpandableReelSlotStopAction : SlotStopAction
    {
        private readonly IExpandableReelOperation _operation;

        private readonly IExpandableReelScaleBgComponent _scale;

        private readonly ExpandableReelReelEngine _engine;

        private readonly IExpandableReelAnimation _animation;

        private readonly IReelsEffect _shake;

        private readonly MachineEnvironment _environment;

        private readonly int _simpleLineCount;

        /// <summary>
        /// Symbol id that counts as empty filler in the top rows of a reel.
        /// </summary>
        private readonly int _fakeIconId;

        /// <summary>
        /// Wait before the scene rescale starts, used as the length of an EmptyIntervalAction.
        /// </summary>
        private readonly int _timeBeforeScale;

        /// <summary>
        /// Wait between the scene rescale and the per-reel rescale.
        /// </summary>
        private readonly int _timeBetweenScale;

        private readonly int _reelOffset;

        public ExpandableReelSlotStopAction(ReelEngine engine,
                                           List<List<int>> viewReels,
                                           ISpinConfig spinConfig,
                                           IAnticipationConfig anticipationConfig,
                                           IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator,
                                           IExpandableReelScaleBgComponent scale,
                                           IExpandableReelOperation operation,
                                           IExpandableReelAnimation animation,
                                           MachineEnvironment environment,
                                           IReelsEffect shake,
                                           int simpleLineCount, int fakeIconId,
                                           int timeBeforeScale,
                                           int timeBetweenScale, int reelOffset)
            : base(engine, viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator)
        {
            _operation = operation;
            _scale = scale;
            // The cast throws InvalidCastException unless the engine is an
            // ExpandableReelReelEngine, whose render system the stop sequence needs.
            _engine = (ExpandableReelReelEngine) engine;
            _animation = animation;
            _environment = environment;
            _simpleLineCount = simpleLineCount;
            _fakeIconId = fakeIconId;
            _timeBeforeScale = timeBeforeScale;
            _timeBetweenScale = timeBetweenScale;
            _reelOffset = reelOffset;
            _shake = shake;
        }

        protected override AbstractIntervalAction Build()
        {
            // If the top rows hold no qualifying symbol, the stop is plain and sends no popup
            // events.
            if (!_operation.IsFeatureEnable(ViewReels, _fakeIconId, _simpleLineCount))
            {
                return base.Build();
            }
            // Sent only on the expansion path; the matching PopupIsClosed is attached to Done of
            // the combined sequence below.
            _environment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>();
            // Rows per reel after expansion; with ExpandableReelOperation each value lies between
            // _simpleLineCount and twice it.
            var format = _operation.ReelFormat(ViewReels, _fakeIconId, _simpleLineCount);
            // Two branches run in parallel: the flying animation with the shake, and a timed chain
            // of wait, scene scale, wait, reel scale and then the window update. Example: with 3
            // base rows and format {0:3, 1:5, 2:4}, the scene is scaled with key 2 and the reels
            // get keys [0, 2, 1], so _scaleFactor must hold every key from 0 to 3. The window
            // update comes last, after both rescales.
            var animationInterval = new ParallelInterval(
                new ParallelInterval(
                    _animation.GetReelAnimation(_engine.ReelConfig.ReelCount, new Vector2D(_scale.ReelDelta, 0), _engine.ReelConfig.SymbolSize, format.Values.ToList()),
                    _shake.GetEffectAction()),
                new SequenceInterval(
                    new EmptyIntervalAction(_timeBeforeScale),
                    _scale.ScaleScene(format.Values.Max() - _simpleLineCount),
                    new EmptyIntervalAction(_timeBetweenScale),
                    new SequenceInterval(
                        _scale.ScaleReels(format.Values.Select(x => x - _simpleLineCount).ToList()),
                        new FuncIntervalAction(() => { _engine.GetRenderSystem.VisibleEntitiesPositions = _operation.ChangeVisibleEntites(format, _engine.ReelConfig.LineCount, _engine.ReelConfig.SymbolSize,_reelOffset); }))));
            // The expansion runs after the base stop, so PopupIsClosed fires only once
            // both the reel stop and the whole rescale sequence are done.
            var start = new SequenceInterval(base.Build(), animationInterval);
            start.Done += () => { _environment.EventAggregator.SendMessage<SlotEvents.PopupIsClosed>(); };
            return start;
        }
    }

    /// <summary>
    /// Helpers that work only on their arguments. viewReels is indexed by reel and then by row, and
    /// each reel list needs at least disableLine rows or the indexing throws.
    /// </summary>
    internal class ExpandableReelOperation : IExpandableReelOperation
    {
        /// <summary>
        /// True as soon as any reel holds a symbol other than fakeIconId in rows 0 to
        /// disableLine-1. False when all those cells are filler, when there are no reels, or when
        /// disableLine is zero.
        /// </summary>
        public bool IsFeatureEnable(List<List<int>> viewReels, int fakeIconId, int disableLine)
        {
            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < disableLine; j++)
                {
                    if (viewReels[i][j] != fakeIconId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Gives each reel disableLine plus its number of non-filler cells in rows 0 to
        /// disableLine-1. Example: with disableLine 3, a reel whose first three rows are filler, 7
        /// and 2 gives 3 + 2 = 5, and an all-filler reel keeps 3. The scan direction does not
        /// change the count.
        /// </summary>
        public Dictionary<int, int> ReelFormat(List<List<int>> viewReels, int fakeIconId, int disableLine)
        {
            var format = new Dictionary<int, int>();
            for (int i = 0; i < viewReels.Count; i++)
            {
                var index = disableLine;
                for (int j = disableLine-1; j >= 0; j--)
                {
                    if (viewReels[i][j] != fakeIconId)
                    {
                        index++;
                    }
                }
                format.Add(i, index);
            }
            return format;
        }

        /// <summary>
        /// Turns a row count per reel into a window position: X steps by the symbol width, and Y is
        /// the rows not shown times the symbol height, minus offset. Example: 6 slot lines, 3
        /// visible, symbol size 100 by 120 and offset 10 put reel 2 at (200, 350); with all 6
        /// visible, Y is -10. The keys of visibleIndexes must run from 0 to Count-1, or the lookup
        /// throws.
        /// </summary>
        public Dictionary<int, Vector2D> ChangeVisibleEntites(Dictionary<int, int> visibleIndexes, int sloLines, Vector2D symbolSize,int offset = 0)
        {
            var newPosition = new Dictionary<int, Vector2D>();
            for (int i = 0; i < visibleIndexes.Count; i++)
            {
                var pos = new Vector2D(i * symbolSize.X, (sloLines - visibleIndexes[i]) * symbolSize.Y - offset);
                newPosition.Add(i, pos);
            }
            return newPosition;
        }
    }

    /// <summary>
    /// Base-game spin component that swaps in the expandable start and stop actions and uses the
    /// regular spin config and sound model.
    /// </summary>
    internal class ExpandableReelRegularSpinAnimationComponent : NoWinLinesRegularSpinAnimationComponent
    {
        private readonly IExpandableReelScaleBgComponent _scale;

        private readonly IExpandableReelOperation _operation;

        private readonly IExpandableReelAnimation _animation;

        private readonly IReelsEffect _shake;

        private readonly int _simpleLineCount;

        private readonly int _fakeIconId;

        private readonly int _timeBeforeScale;

        private readonly int _timeBetweenScale;

        private readonly int _reelOffset;

        public ExpandableReelRegularSpinAnimationComponent(IExpandableReelScaleBgComponent scale,
                IExpandableReelAnimation animation,
                IExpandableReelOperation operation,
                IReelsEffect shake,
                int simpleLineCount,
                int fakeIconId, int timeBeforeScale, int timeBetweenScale, int reelOffset)
        {
            _scale = scale;
            _animation = animation;
            _simpleLineCount = simpleLineCount;
            _fakeIconId = fakeIconId;
            _operation = operation;
            _timeBeforeScale = timeBeforeScale;
            _timeBetweenScale = timeBetweenScale;
            _reelOffset = reelOffset;
            _shake = shake;
        }

        protected override AbstractIntervalAction CreateStartSpinAnimation()
        {
            // FirstOrDefault passes null when no anticipator activator is registered.
            return new ExpandableReelStartSpinAction(MachineEnvironment.ReelEngine, MachineEnvironment.AnticipatorActivator.FirstOrDefault(), MachineEnvironment.GameConfig.AnticipationConfig, MachineEnvironment.LineRenderObject, GetRegularSoundModel().GetStartSpinSound(), GetRegularSpinConfig(), _scale, _operation,_reelOffset);
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            // Each stop gets a new action built from the ViewReels of that response.
            return new ExpandableReelSlotStopAction(MachineEnvironment.ReelEngine, r.ViewReels, GetRegularSpinConfig(), MachineEnvironment.GameConfig.AnticipationConfig, GetRegularSoundModel(), MachineEnvironment.AnticipatorActivator.FirstOrDefault(), _scale, _operation, _animation, MachineEnvironment, _shake, _simpleLineCount, _fakeIconId, _timeBeforeScale, _timeBetweenScale, _reelOffset);
        }
    }

    /// <summary>
    /// Free spin version: uses the spin config and sound model handed in by the base component
    /// instead of the regular ones.
    /// </summary>
    internal class ExpandableReelFreeSpinsAnimationComponent : NoWinLinesFreeSpinAnimationComponent
    {
        private readonly IExpandableReelScaleBgComponent _scale;

        private readonly IExpandableReelOperation _operation;

        private readonly IExpandableReelAnimation _animation;

        private readonly IReelsEffect _shake;

        private readonly int _simpleLineCount;

        private readonly int _fakeIconId;

        private readonly int _timeBeforeScale;

        private readonly int _timeBetweenScale;

        private readonly int _reelOffset;

        public ExpandableReelFreeSpinsAnimationComponent(IExpandableReelScaleBgComponent scale, IExpandableReelAnimation animation, IExpandableReelOperation operation, IReelsEffect shake,
            int simpleLineCount, int fakeIconId, int timeBeforeScale,
            int timeBetweenScale,
            int reelOffset)
        {
            _scale = scale;
            _animation = animation;
            _simpleLineCount = simpleLineCount;
            _fakeIconId = fakeIconId;
            _operation = operation;
            _timeBeforeScale = timeBeforeScale;
            _timeBetweenScale = timeBetweenScale;
            _reelOffset = reelOffset;
            _shake = shake;
        }

        protected override AbstractIntervalAction CreateStartSpinAnimation(ISpinConfig spinConfig)
        {
            return new ExpandableReelStartSpinAction(MachineEnvironment.ReelEngine, MachineEnvironment.AnticipatorActivator.FirstOrDefault(), MachineEnvironment.GameConfig.AnticipationConfig, MachineEnvironment.LineRenderObject, MachineEnvironment.FreeSpinSoundModel.GetStartSpinSound(), spinConfig, _scale, _operation, _reelOffset);
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig,
            IReelSoundModel soundModel)
        {
            return new ExpandableReelSlotStopAction(MachineEnvironment.ReelEngine, response.ViewReels, spinConfig, MachineEnvironment.GameConfig.AnticipationConfig, soundModel, MachineEnvironment.AnticipatorActivator.FirstOrDefault(), _scale, _operation, _animation, MachineEnvironment, _shake, _simpleLineCount, _fakeIconId, _timeBeforeScale, _timeBetweenScale, _reelOffset);
        }
    }

    /// <summary>
    /// Finds the scalable scene parts, reels and top masks by id and builds the actions that scale
    /// them. _scaleFactor maps an extra-row count to a scale factor, and key 0 holds the base
    /// scale.
    /// </summary>
    internal class ExpandableReelScaleBgComponent : SlotComponent, IExpandableReelScaleBgComponent
    {
        private List<SceneObject> _scalableObjects;

        private List<SceneObject> _reelObjects;

        private List<SceneObject> _topMaskObjects;

        private readonly Dictionary<int, float> _scaleFactor;

        private readonly int _scaleDuration;

        private readonly int _scalablePartCount;

        /// <summary>
        /// Horizontal distance between the first two reels, set in Initialize; the stop action uses
        /// it as the X step per reel for the flying animation.
        /// </summary>
        public float ReelDelta { get; private set; }

        /// <summary>
        /// Used both as the dictionary key of the base scale and as the zero duration of a reset.
        /// </summary>
        private const int DefaultScalseFactorKey = 0;
        private const string ReelObjectPattern = "reel_{0}";
        private const string TopMaskjectPattern = "topMask{0}";
        private const string ScalableObjectPattern = "ScalableScene_{0}";

        public ExpandableReelScaleBgComponent(Dictionary<int, float> scaleFactor,
                                             int scaleDuration, 
                                             int scalablePartCount)
        {
            _scaleFactor = scaleFactor;
            _scaleDuration = scaleDuration;
            _scalablePartCount = scalablePartCount;
        }

        public override void Initialize()
        {
            base.Initialize();

            var scene = MachineEnvironment.SlotScene;
            _scalableObjects = new List<SceneObject>();
            // Scalable parts are numbered from 0.
            for (var i = 0; i < _scalablePartCount; i++)
            {
                _scalableObjects.Add(scene.FindById<SceneObject>(string.Format(ScalableObjectPattern, i)));
            }

            var reelCount = MachineEnvironment.ReelEngine.ReelConfig.ReelCount;
            _reelObjects = new List<SceneObject>(reelCount);
            _topMaskObjects = new List<SceneObject>(reelCount);
            // Reels and top masks are numbered from 1, so list index i holds object i + 1.
            for (var i = 1; i < reelCount + 1; i++)
            {
                _reelObjects.Add(scene.FindById<SceneObject>(string.Format(ReelObjectPattern, i)));
                _topMaskObjects.Add(scene.FindById<SceneObject>(string.Format(TopMaskjectPattern, i)));
            }

            // Needs at least two reels, or _reelObjects[1] is out of range.
            ReelDelta = (float)(_reelObjects[1].TransformModel.Position.X - _reelObjects[0].TransformModel.Position.X);
        }

        /// <summary>
        /// Linearly interpolates a uniform scale on every scalable part, from the base factor to
        /// the factor for scaleFactor. Key 0 gives a zero-length action from base to base, which
        /// snaps the scene back; any other key takes _scaleDuration. A key missing from
        /// _scaleFactor throws when the action is built.
        /// </summary>
        public AbstractIntervalAction ScaleScene(int scaleFactor = DefaultScalseFactorKey)
        {
            var duration = scaleFactor == DefaultScalseFactorKey ? DefaultScalseFactorKey : _scaleDuration;
            var intervalAction = new InterpolateIntervalAction<float>()
                .WithParameters(duration, _scaleFactor[DefaultScalseFactorKey], _scaleFactor[scaleFactor],
                    MathHelper.LinearInterpolation);

            intervalAction.ValueChange += scale =>
            {
                _scalableObjects.ForEach(s => s.TransformModel.Scale = new Vector2D(scale, scale));
            };
            return intervalAction;
        }

        /// <summary>
        /// Builds one instant action per entry that sets the Y scale of the reel and its top mask
        /// to the inverse of that entry's factor and keeps X at 1. Example: a factor of 0.8 gives a
        /// Y scale of 1.25. More entries than reels throw, and each factor is looked up when its
        /// action runs.
        /// </summary>
        public AbstractIntervalAction ScaleReels(List<int> scales)
        {
            var actions = new List<AbstractIntervalAction>();
            for (var i = 0; i < scales.Count; i++)
            {
                var reelObject = _reelObjects[i];
                var topMask = _topMaskObjects[i];
                // Kept in locals so each closure holds its own reel, mask and key.
                var scale = scales[i];

                actions.Add(new FuncIntervalAction(() =>
                {
                    var yScale = 1f / _scaleFactor[scale];
                    topMask.TransformModel.Scale = new Vector2D(1, yScale);
                    reelObject.TransformModel.Scale = new Vector2D(1, yScale);
                }));
            }

            return new ParallelInterval(actions);
        }
    }

    /// <summary>
    /// Start spin action that puts the layout back to the unexpanded state before the base spin
    /// begins.
    /// </summary>
    internal class ExpandableReelStartSpinAction : StartSpinAction
    {
        private readonly IExpandableReelScaleBgComponent _scale;
        private readonly IExpandableReelOperation _operation;
        private readonly ExpandableReelReelEngine _engine;
        private readonly int[] _defaultScales;

        private readonly int _reelOffset;

        public ExpandableReelStartSpinAction(ReelEngine engine,
                                            IReelAnimationActivator anticipatorActivator,
                                            IAnticipationConfig config,
                                            IReelsLinesObject lineRenderer,
                                            ISoundPlayerWrapper sound,
                                            ISpinConfig spinConfig,
                                            IExpandableReelScaleBgComponent scale,
                                            IExpandableReelOperation operation,
                                            int reelOffset)
            : base(engine, anticipatorActivator, config, lineRenderer, sound, spinConfig)
        {
            _engine = (ExpandableReelReelEngine) engine;
            _scale = scale;
            _operation = operation;
            // All zeros, so every reel gets the base factor key.
            _defaultScales = new int[_engine.ReelConfig.ReelCount];
            _reelOffset = reelOffset;
        }

        protected override AbstractIntervalAction Build()
        {
            // Order: reels back to the base Y scale, visible windows back to
            // DefaultVisiblePosition, scene snapped to the base scale by the zero-length
            // ScaleScene, and then the normal spin, so the reels start spinning from the
            // unexpanded layout.
            return new SequenceInterval(_scale.ScaleReels(_defaultScales.ToList()),
                                        new FuncIntervalAction(() => { 
                                            _scale.ScaleScene();
                                            _engine.GetRenderSystem.VisibleEntitiesPositions = _operation.ChangeVisibleEntites(_engine.DefaultVisiblePosition(), _engine.ReelConfig.LineCount, _engine.ReelConfig.SymbolSize, _reelOffset);
                                        }),
                                        _scale.ScaleScene(),
                                        base.Build());
        }
    }

    /// <summary>
    /// Scatter version that replaces only the stop action, using the regular spin config and
    /// sounds.
    /// </summary>
    internal class ExpandableReelScatterAnimationComponent : NoWinLinesScatterAnimationComponent
    {
        private readonly IExpandableReelScaleBgComponent _scale;

        private readonly IExpandableReelOperation _operation;

        private readonly IExpandableReelAnimation _animation;

        private readonly IReelsEffect _shake;

        private readonly int _simpleLineCount;

        private readonly int _fakeIconId;

        private readonly int _timeBeforeScale;

        private readonly int _timeBetweenScale;

        private readonly int _reelOffset;

        public ExpandableReelScatterAnimationComponent(IExpandableReelScaleBgComponent scale,
            IExpandableReelAnimation animation,
            IExpandableReelOperation operation,
            IReelsEffect shake,
            int simpleLineCount,
            int fakeIconId, int timeBeforeScale, int timeBetweenScale, int reelOffset)
        {
            _scale = scale;
            _animation = animation;
            _simpleLineCount = simpleLineCount;
            _fakeIconId = fakeIconId;
            _operation = operation;
            _timeBeforeScale = timeBeforeScale;
            _timeBetweenScale = timeBetweenScale;
            _reelOffset = reelOffset;
            _shake = shake;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            return new ExpandableReelSlotStopAction(MachineEnvironment.ReelEngine, r.ViewReels, GetRegularSpinConfig(),
                MachineEnvironment.GameConfig.AnticipationConfig, GetRegularSoundModel(),
                MachineEnvironment.AnticipatorActivator.FirstOrDefault(), _scale, _operation, _animation,
                MachineEnvironment, _shake, _simpleLineCount, _fakeIconId, _timeBeforeScale, _timeBetweenScale, _reelOffset);
        }
    }
}
