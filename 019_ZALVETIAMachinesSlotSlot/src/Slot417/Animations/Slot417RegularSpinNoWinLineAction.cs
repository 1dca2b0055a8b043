/*
 * Builds the regular-spin win-line show in four steps. First an opening blink of all winning icons
 * plays with the win sound, then personal jackpot popups from the current spin response, then a
 * skippable series of per-line tooltips with sound, and last an endless repeat of the all-line
 * blink followed by each line without sound. Icon animations run on per-cell reel engines from the
 * shared helper, in parallel with the base blink. The tooltip step fills the list of soundless
 * line actions that the repeating step reads by index.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Slot.Slot377.Animations;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using ZALVETIA.Machines.Slot.Slot.Slot355.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.Shared;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.Ext.Actions;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;
using ZALVETIA.Machines.Slot.Actions;
using ColoringLine = ReelsEngine.Lines.ColoringLine;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Animations
{
    internal class Slot417RegularSpinNoWinLineAction : Slot377RegularSpinNoWinLineAction
    {
        private readonly Slot417PersonalJackpotWinLinesActionProvider _personalJackpotWinLinesActionProvider;
        /// <summary>
        /// Only the PersonalJackpot value of the current response is read. It is read when Build
        /// runs, not when the popups play.
        /// </summary>
        private readonly IResponseProvider<Slot417MaasSpinModel> _maasSpinResponseProvider;
        private readonly Slot355ReelEngineHelper _reelEngineHelper;

        public Slot417RegularSpinNoWinLineAction(
            IResponseProvider<Slot417MaasSpinModel> maasSpinResponseProvider,
            Slot417PersonalJackpotWinLinesActionProvider personalJackpotWinLinesActionProvider,
            Slot355ReelEngineHelper reelEngineHelper,
            IReelEngine engine,
            List<List<int>> viewReels,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            string animation,
            List<int> wildIndexes,
            List<int> bonusIndexes,
            List<int> scatterIndexes,
            SoundPlayerNode sound,
            IList<int> excludeIndexes = null)
            : base(
                engine,
                viewReels,
                winLines,
                lineModel,
                lineRenderer,
                config,
                animation,
                wildIndexes,
                bonusIndexes,
                scatterIndexes,
                sound,
                excludeIndexes
            )
        {
            _personalJackpotWinLinesActionProvider = personalJackpotWinLinesActionProvider;
            _reelEngineHelper = reelEngineHelper;
            _maasSpinResponseProvider = maasSpinResponseProvider;
        }

        protected override AbstractIntervalAction Build()
        {
            // With no win lines the whole show becomes an empty action, so no sound plays and no
            // jackpot popups are requested.
            if (WinLines.Length == 0)
                return new EmptyIntervalAction();
            var wave = new List<AbstractIntervalAction>
            {
                new PlaySoundAction(WinSound),
                AllLineBlinkAction(false),
                new StopSoundAction(WinSound)
            };
            
            var allLineActionsWoSound = new List<AbstractIntervalAction>();
            // Excluded line indexes are dropped only from the tooltip and repeating steps. The
            // opening wave and every AllLineBlinkAction still animate icons from all win lines.
            var lines = WinLines.Where(l => !_excludeIndexes.Contains(l.LineIndex)).ToList();
            // When this lazy action runs, it appends one soundless action per remaining line to
            // allLineActionsWoSound. The repeating step depends on that list, so it must run after
            // this step has been built.
            var showTooltipsAction = new GCFriendlyLazyAction(() =>
            {
                var lineActions = new List<AbstractIntervalAction>();
                for (int i = 0; i < lines.Count; i++)
                {
                    var line = lines[i];
                    // Copying lines[i] into a local gives each closure its own line. The soundless
                    // action is kept for the repeat step and also handed to the sound variant.
                    var noSoundAction = new OnceFactoredLazyAction(() => GetSingleLineWithoutSoundAction(line));
                    allLineActionsWoSound.Add(noSoundAction);
                    lineActions.Add(
                        new OnceFactoredLazyAction(() => GetSingleLineWithSoundAction(line, noSoundAction))
                    );
                }

                // For example, three remaining lines give a skippable series of three sound
                // actions, and zero lines give an empty action.
                return lineActions.Count > 0
                    ? new SkippableSeriesAction(lineActions)
                    : new EmptyIntervalAction();
            });

            // The inner series is built only when first needed, which by then follows the tooltip
            // step that filled allLineActionsWoSound.
            var repeatedAllLineBlinkWoSoundAction = new RepeatInterval(
                new OnceFactoredLazyAction(() =>
                {
                    var actions = new List<AbstractIntervalAction>
                    {
                        AllLineBlinkAction()
                    };
                    for (int i = 0; i < lines.Count; i++)
                    {
                        var index = i;
                        // Index i here matches the order in which the tooltip step added actions,
                        // so the list must already hold lines.Count entries.
                        actions.Add(allLineActionsWoSound[index]);
                    }
                    return actions.Count > 0
                        ? new SkippableSeriesAction(actions)
                        : new EmptyIntervalAction();
                })
            );

            // The jackpot popup actions are requested here from the current response, before any
            // step has played.
            return new SeriesAction(
                new SeriesAction(wave),
                new SeriesAction(_personalJackpotWinLinesActionProvider.ShowAllJackpotPopupsFromWinlines(
                    _maasSpinResponseProvider.Current.PersonalJackpot)),
                showTooltipsAction,
                repeatedAllLineBlinkWoSoundAction
            );
        }

        /// <summary>
        /// Each distinct winning icon marked animated gets its own sequence: start its animation on
        /// its reel engine, wait for the animation's length, then stop it. All these sequences run
        /// in parallel with the base blink.
        /// </summary>
        protected override AbstractIntervalAction AllLineBlinkAction(bool isRepeating = true)
        {
            var intervalActions = new List<AbstractIntervalAction>();
            var animationsData = GetAnimationData();
            for (int drawableIdxId = 0; drawableIdxId < animationsData.IconsBatch.Count; drawableIdxId++)
            {
                var drawableIdx = animationsData.IconsBatch[drawableIdxId];
                if (drawableIdx.IsAnimated)
                {
                    var animation = Engine.IconModel.Icon(drawableIdx.DrawableIndex)?.GetAnimation(Animation);
                    // If the icon or its animation is missing, the wait is 0 ms, so start and stop
                    // happen back to back.
                    var actionDuration = animation?.DurationInMilliseconds ?? 0;
                    var actions = new SequenceInterval(
                        StartAnimationOnIcon(drawableIdx.Reel, drawableIdx.Line),
                        new EmptyIntervalAction(actionDuration),
                        StopAnimationOnIcon(drawableIdx.Reel, drawableIdx.Line)
                    );
                    intervalActions.Add(actions);
                }
            }
            intervalActions.Add(base.AllLineBlinkAction(isRepeating));
            return new ParallelInterval(intervalActions);
        }

        protected override AbstractIntervalAction StartAnimationOnIcon(int reelIndex, int lineIndex) =>
            new FuncIntervalAction(() =>
            {
                // The engine is looked up when the action runs, and the configured Animation name
                // is played on the entity at 0,0. If that position is empty, nothing happens.
                var reelEngine = _reelEngineHelper.GetEngine(reelIndex, lineIndex);
                var entity = reelEngine.GetStopedEntity(0, 0);
           
                if (entity == null) return;
                
                reelEngine.StartAnimation(entity, Animation, null);
            });

        protected override AbstractIntervalAction StopAnimationOnIcon(int reelIndex, int lineIndex) =>
            new FuncIntervalAction(() =>
            {
                // Stopping uses the same lookup and the same Animation name as starting, so it
                // cancels exactly what the start action began.
                var reelEngine = _reelEngineHelper.GetEngine(reelIndex, lineIndex);
                var entity = reelEngine.GetStopedEntity(0, 0);
           
                if (entity == null) return;

                reelEngine.StopAnimation(entity, Animation);
            });

        /// <summary>
        /// Collects each winning cell once across all win lines. For example, cell 7 appearing in
        /// two lines is added only on its first occurrence. The flag array has reelCount *
        /// lineCount entries, so cell indexes must stay below that product.
        /// </summary>
        private AnimationLinesDataItem GetAnimationData()
        {
            var animationLinesData = new AnimationLinesDataItem();
            var reelCount = Engine.ReelConfig.ReelCount;
            var lineCount = Engine.ReelConfig.LineCount;
            var used = new bool[reelCount * lineCount];
            foreach (var line in WinLines)
            {
                foreach (var icon in line.IconsIndexes)
                {
                    if (used[icon])
                        continue;
                    animationLinesData.IconsBatch.Add(GetIconInfo(icon));

                    used[icon] = true;
                }
            }

            return animationLinesData;
        }
        
        /// <summary>
        /// The soundless per-line blink runs through the helper's per-cell engines, with "anim" as
        /// the single-icon animation name.
        /// </summary>
        protected override AbstractIntervalAction GetSingleLineWithoutSoundAction(Line line) =>
            new Slot355SingleLineBlinkAction(
                _reelEngineHelper,
                engine: Engine,
                winLines: WinLines,
                lineModel: LineModel,
                lineRenderer: LineRenderer,
                config: Config,
                animation: Animation,
                animationData: GetAnimationItem(line),
                singleAnimName: "anim"
            );

        /// <summary>
        /// The sound variant is built on the base engine with no soundless action attached. It uses
        /// the wild indexes and the same "anim" name.
        /// </summary>
        protected override AbstractIntervalAction GetSingleLineWithSoundAction(Line line) =>
            new SingleLineSoundBlinkAction(
                Engine,
                WinLines,
                GetAnimationItem(line),
                _wildIndexes,
                null,
                LineModel,
                LineRenderer,
                Config,
                Animation,
                "anim"
            );

        /// <summary>
        /// Icon info is recomputed from all win lines and the view reels on every call. Each icon
        /// of the line is then added with its reel, row and icon id, flagged as animated.
        /// </summary>
        protected override AnimationLinesDataItem CreateAnimationItem(Line line, int wildIconIndex = -1)
        {
            var animationLines = new AnimationLinesDataItem();
            var iconInfos = CreateIconInfo(WinLines, ViewReels);
            foreach (var icon in line.IconsIndexes)
                animationLines.IconsBatch.Add(new IconIndex(iconInfos[icon].ReelId, iconInfos[icon].RowId, iconInfos[icon].IconId, true));

            return animationLines;
        }

        /// <summary>
        /// Returns an empty list, so no coloring lines are supplied for this slot.
        /// </summary>
        protected override IEnumerable<ColoringLine> GetColoringLines() => new List<ColoringLine>();
    }
}
