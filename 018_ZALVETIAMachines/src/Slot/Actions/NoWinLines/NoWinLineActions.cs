/*
 * Builds the timed win-line presentations for a slot machine and loads its per-subgame reel
 * configuration. RegularSpinNoWinLineAction chains a sounded blink of all winning lines, then a
 * one-by-one pass over the non-excluded lines with sound, then an endless repeat of the blink
 * followed by silent per-line actions; its Wilds subclass swaps the all-lines blink for a wild
 * animation when wilds sit on the win lines. ScatterNoWinLineAction handles wins with line index 0
 * separately from wins with any other index. The two animation components build these actions from
 * a spin response and pass each one a PlayedNonWilds list that they own. ReelsEngineConfigManager
 * caches configs in static dictionaries keyed by subgame id, layering a subgame's JSON over a
 * cloned default config. BounceState precomputes per-frame reel offsets for a stop that overshoots
 * its target and settles back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using Evtero.Content;
using Evtero.Ext.Actions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.NoWinLines
{
    internal class RegularSpinNoWinLineAction : RegularSpinLineAction
    {
        /// <summary>
        /// Line indexes in this list are left out of the per-line pass and the repeated per-line
        /// pass, though the opening all-lines blink still covers them.
        /// </summary>
        protected readonly IList<int> _excludeIndexes;

        public RegularSpinNoWinLineAction(ReelEngine engine, List<List<int>> viewReels,
            IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer,
            ISpinConfig config, string animation, List<int> wildIndexes, List<int> bonusIndexes,
            List<int> scatterIndexes, ISoundPlayerWrapper sound, IList<int> excludeIndexes = null)
            : base(
                engine, viewReels, winLines, lineModel, lineRenderer, config, animation, wildIndexes, bonusIndexes,
                scatterIndexes, sound)
        {
            // With no list given, only the win whose LineIndex is 0 is excluded.
            _excludeIndexes = excludeIndexes ?? new List<int> { 0 };
        }

        protected override AbstractIntervalAction Build()
        {
            // With no wins, the result is a zero-length action, so nothing plays and no sound
            // starts.
            if (WinLines.Length == 0)
                return new EmptyIntervalAction(0);

            // Passing false asks for a single, non-repeating blink framed by the win sound's start
            // and stop.
            var winSoundActions = new List<AbstractIntervalAction>(3)
            {
                new PlaySoundAction(WinSound),
                AllLineBlinkAction(false),
                new StopSoundAction(WinSound),
            };
            // Filled by the first lazy factory below and read by index in the repeated factory, so
            // both stages share the same silent action objects.
            var noSoundActions = new List<AbstractIntervalAction>();


            // The filter runs once here, so both stages iterate the same list in the same order,
            // which keeps noSoundActions[i] matched to lines[i].
            var lines = WinLines.Where(l => !_excludeIndexes.Contains(l.LineIndex))
                .ToList();


            // The series runs in three steps: the sounded all-lines blink, the sounded per-line
            // pass, then the repeat.
            var result = new SeriesAction(
                new SeriesAction(winSoundActions),
                new GCFriendlyLazyAction(() =>
                    {
                        var actions = new List<AbstractIntervalAction>();
                        for (var i = 0; i < lines.Count; ++i)
                        {
                            var line = lines[i];
                            // Each line's silent action is created first so that its sounded
                            // counterpart can be handed a reference to it.
                            var noSoundAction = new OnceFactoredLazyAction(() => GetSingleLineWithoutSoundAction(line));
                            noSoundActions.Add(noSoundAction);
                            actions.Add(new OnceFactoredLazyAction(() => GetSingleLineWithSoundAction(line, noSoundAction)));
                        }
                        // If every win was excluded there is no per-line pass, and a zero-length
                        // action keeps the series moving.
                        if (actions.Count <= 0) return new EmptyIntervalAction(0);

                        return new SkippableSeriesAction(actions);
                    }
                ), new RepeatInterval(
                    new OnceFactoredLazyAction(() =>
                    {
                        // Each repeat starts with a repeating all-lines blink, then replays the
                        // silent per-line actions in the same order as the sounded pass.
                        var actions = new List<AbstractIntervalAction>
                        {
                            AllLineBlinkAction()
                        };
                        for (var i = 0; i < lines.Count; ++i)
                        {
                            var id = i;
                            actions.Add(noSoundActions[id]);

                        }
                        if (actions.Count <= 0) return new EmptyIntervalAction(0);
                        return new SkippableSeriesAction(actions);
                    })
                )
            );

            return result;
        }

        protected override AnimationLinesDataItem CreateAnimationItem(Line line, int wildIconIndex = -1)
        {
            var item = new AnimationLinesDataItem();
            // The icon map covers every position on all win lines, so any position of this line
            // can be looked up.
            var infos = CreateIconInfo(WinLines, ViewReels);
            var iconsId = line.IconsIndexes.Select(p => infos[p].IconId).ToList();

            // The line colour defaults to the first icon's colour and is replaced by the colour of
            // the first non-wild icon if one exists. For icons [wild, 4, 4], the colour comes from
            // icon 4.
            Color boundColor = NoWinLinesUtils.GetBoundColor(iconsId[0], LineModel);
            if (iconsId.Any(p => !_wildIndexes.Contains(p)))
            {
                boundColor = NoWinLinesUtils.GetBoundColor(iconsId.First(p => !_wildIndexes.Contains(p)), LineModel);
            }
            
            foreach (var iconId in line.IconsIndexes)
            {
                item.IconsBatch.Add(new IconIndex(infos[iconId].ReelId, infos[iconId].RowId, infos[iconId].IconId));
                // One bound line is added per icon position, and all of them share the same
                // colour.
                item.LinesBatch.Add(new ColoringLine(boundColor, LineModel.GetSymbolBoundLine(iconId).Line));
            }
            return item;
        }

        protected virtual AbstractIntervalAction GetSingleLineWithSoundAction(Line line, AbstractIntervalAction noSoundAction)
        {
            // The silent counterpart is passed through so that the single-line action can refer to
            // it.
            return new SingleLineSoundBlinkAction(Engine, WinLines, GetAnimationItem(line), _wildIndexes, noSoundAction);
        }
        protected override IEnumerable<ColoringLine> GetColoringLines()
        {
            return NoWinLinesUtils.GetColoringLines(WinLines, ViewReels, Engine, LineModel);
        }


        protected virtual Dictionary<int, IconInfo> CreateIconInfo(IEnumerable<Line> winLines, IReadOnlyList<List<int>> viewReels)
        {
            // Distinct keeps ToDictionary from throwing when two win lines share a position.
            List<int> iconIds = winLines.SelectMany(p => p.IconsIndexes).Distinct().ToList();
            var reelCount = Engine.ReelConfig.ReelCount;
            // Positions are numbered row by row across the reels. With 5 reels, position 7 maps to
            // reel 7 % 5 = 2 and row 7 / 5 = 1, so its icon id is viewReels[2][1].
            return iconIds.Select(p =>
                               new IconInfo
                               {
                                   OrdinalNumber = p,
                                   ReelId = p % reelCount,
                                   RowId = p / reelCount,
                                   IconId = viewReels[p % reelCount][p / reelCount]
                               })
                          .ToDictionary(p => p.OrdinalNumber, p => p);
        }
    }
}
namespace ZALVETIA.Machines.Slot.Actions.NoWinLines
{
    internal class RegularSpinNoWinLineWildsAction : RegularSpinNoWinLineAction
    {
        /// <summary>
        /// The list is passed through to WildAnimationBuilder; its contents are managed there and
        /// by the component that owns it.
        /// </summary>
        private readonly List<int> _playedNonWilds;
        
        public RegularSpinNoWinLineWildsAction(ReelEngine engine, List<List<int>> viewReels,
            IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer,
            ISpinConfig config, string animation, List<int> wildIndexes, List<int> bonusIndexes,
            List<int> scatterIndexes, ISoundPlayerWrapper sound, List<int> playedNonWilds=null)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, wildIndexes, bonusIndexes,
                scatterIndexes, sound)
        {
            _playedNonWilds = playedNonWilds;
        }

        protected override AbstractIntervalAction AllLineBlinkAction(bool isRepeating = true)
        {
            // The wild animation is used only when at least one wild icon sits on the win lines;
            // otherwise the base blink runs unchanged.
            if (WinLines.Length > 0 && NoWinLinesUtils.IsWildOnWinLines(WinLines, ViewReels, _wildIndexes))
            {
                var builder = new WildAnimationBuilder(Engine, LineRenderer, Config,
                    LineModel, WinSound, WinLines,
                    ViewReels, _wildIndexes, Animation, _playedNonWilds);
                return builder.BuildWildAnimation(isRepeating);
            }
            return base.AllLineBlinkAction(isRepeating);
        }
    }
}
namespace ZALVETIA.Machines.Slot.Actions.NoWinLines
{
    internal class ScatterNoWinLineAction : ScatterLineAction
    {
        /// <summary>
        /// Kept so that Build can stop the spin sound when there are no wins with a nonzero line
        /// index.
        /// </summary>
        private readonly ISoundPlayerWrapper _spinSound;

        public ScatterNoWinLineAction(ReelEngine engine, List<List<int>> viewReels,
                    IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer,
                    ISpinConfig config, string animation, ISoundPlayerWrapper winLinesSound, 
                    ISoundPlayerWrapper spinSound,  IEnumerable<int> scatterIcons)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config,
                   animation, winLinesSound, spinSound, scatterIcons
                )
        {
            _spinSound = spinSound;
        }

        protected override AbstractIntervalAction Build()
        {
            if (WinLines.Length == 0)
                return new EmptyIntervalAction(0);
            var list = new List<AbstractIntervalAction>();

            // Wins are split by LineIndex: index 0 goes down the drawn-lines path, and any other
            // index goes down the sounded all-lines blink. Both paths can run in the same spin.
            bool isLineWin = WinLines.Count(p => p.LineIndex == 0) > 0,
                 nonLineWin = WinLines.Count(p => p.LineIndex != 0) > 0;

            // The spin sound is stopped only when the win sound will not take over.
            if (!nonLineWin)
                list.Add(new StopSoundAction(_spinSound));
            if (nonLineWin)
            {
                list.Add(new PlaySoundAction(WinSound));                
                AllLinesBlinkAnimation(list);
                list.Add(new StopSoundAction(WinSound));
            }
            if (isLineWin)
            {
                // CreateAnimationItem is called separately for the drawn lines and for the blink,
                // so each receives its own item.
                list.Add(AddDrawableLines(CreateAnimationItem().LinesBatch));
                list.Add(CreateSingleLineSoundBlinkAction(CreateAnimationItem()));
            }
            // Lines are always cleared at the end, whichever branches ran.
            list.Add(new ClearLinesAction(LineRenderer));

            return new SeriesAction(list);
        }

        /// <summary>
        /// Virtual so that subclasses can add a different or longer blink to the same list.
        /// </summary>
        protected virtual void AllLinesBlinkAnimation(List<AbstractIntervalAction> actions)
        {
            actions.Add(new AllLinesBlinkAction(Engine, GetColoringLines(), LineRenderer, Config));
        }

        protected override IEnumerable<ColoringLine> GetColoringLines()
        {
            return NoWinLinesUtils.GetColoringLines(WinLines, ViewReels, Engine, LineModel);
        }
    }
}
namespace ZALVETIA.Machines.Slot.Actions.NoWinLines.Animations
{
    internal class NoWinLinesFreeSpinAnimationWildsComponent : NoWinLinesFreeSpinAnimationComponent
    {
        protected override AbstractIntervalAction CreateFreeSpinAnimation(SpinResponse response)
        {
            return new FreeSpinNoWinLineWildsAction(MachineEnvironment.ReelEngine, response.ViewReels,
                response.WinLines, MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject,
                MachineEnvironment.GameConfig.FreeSpinConfig,
                MachineEnvironment.FreeSpinSoundModel.GetWinSound(), FsSound, String.Empty, MachineEnvironment.SlotParams.WildIcons.Select(icon => icon.IconIndex).ToList(), PlayedNonWilds);
        }

        /// <summary>
        /// Created once per component and handed to every free-spin action it builds, so the
        /// contents persist across spins of this component.
        /// </summary>
        public readonly List<int> PlayedNonWilds = new List<int>();
    }
}
namespace ZALVETIA.Machines.Slot.Actions.NoWinLines.Animations
{
    internal class NoWinLinesRegularSpinAnimationWildsComponent : RegularSpinAnimationComponent
    {

        protected ISoundPlayerWrapper FsSound;

        public override void Initialize()
        {
            base.Initialize();
        }

        protected override AbstractIntervalAction CreateStartSpinAnimation()
        {
            return new StartSpinAction(MachineEnvironment.ReelEngine,
                MachineEnvironment.AnticipatorActivator.FirstOrDefault(),
                MachineEnvironment.GameConfig.AnticipationConfig,
                MachineEnvironment.LineRenderObject,
                GetRegularSoundModel().GetStartSpinSound(),
                GetRegularSpinConfig());
        }

        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response,
            IReelSoundModel soundModelFactory)
        {
            // Each regular spin gets a fresh action, but all of them share this component's
            // PlayedNonWilds list.
            return new RegularSpinNoWinLineWildsAction(MachineEnvironment.ReelEngine, response.ViewReels,
                response.WinLines, MachineEnvironment.LineModel,
                MachineEnvironment.LineRenderObject, GetRegularSpinConfig(), "repeated",
                MachineEnvironment.SlotParams.WildIcons.Select(icon => icon.IconIndex).ToList(),
                MachineEnvironment.SlotParams.BonusIcons.Select(icon => icon.IconIndex).ToList(),
                MachineEnvironment.SlotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList(),
                GetRegularSoundModel().GetWinSound(), PlayedNonWilds);
        }

        protected override AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response,
            IReelSoundModel soundModelFactory)
        {
            // Auto spins use the free-spin config and FsSound instead of the regular spin config.
            return new AutoSpinNoWinLineWildsAction(MachineEnvironment.ReelEngine,
                response.ViewReels, response.WinLines,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, MachineEnvironment.GameConfig.FreeSpinConfig, soundModelFactory.GetWinSound(),
                FsSound,
                MachineEnvironment.SlotParams.WildIcons.Select(icon => icon.IconIndex).ToList(), "repeated", PlayedNonWilds);
        }
        /// <summary>
        /// Shared with both the regular and the auto-spin actions built by this component.
        /// </summary>
        public readonly List<int> PlayedNonWilds = new List<int>();
    }
}
namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    public class ReelsEngineConfigManager : ISlotConfigManager
    {
        /// <summary>
        /// Formatted with the subgame id, so id 3 gives the asset bundle name "game3_common".
        /// </summary>
        protected const string GAME_COMMON_PATTERN = "game{0}_common";

        private const string DEFAULT_CONFIG_PATTERN = "default_config.json";

        /// <summary>
        /// Both paths are read from the per-subgame asset bundle, not from the shared game_common
        /// bundle.
        /// </summary>
        protected const string SLOT_GAME_CONFIG = "slot/game_config.json";
        protected const string CUSTOM_GAME_CONFIG = "slot/custom_config.json";

        /// <summary>
        /// Config cache keyed by subgame id; it is read and written only under its own lock.
        /// </summary>
        private static readonly Dictionary<int, ReelsEngineConfig> sm_configs = new Dictionary<int, ReelsEngineConfig>();
        private static readonly Dictionary<int, ICustomGameConfig> custom_configs = new Dictionary<int, ICustomGameConfig>();
        /// <summary>
        /// Holds custom config JSON read during loading until GetCustomConfig consumes it. The
        /// first JSON stored for an id is kept.
        /// </summary>
        protected static readonly Dictionary<int, JObject> custom_configs_json = new Dictionary<int, JObject>();

        private static readonly object sm_lock = new object();
        private static IContentManager sm_contentManager;

        protected static ReelsEngineConfig _defaultConfig;

        public static ReelsEngineConfig GetConfig(Game game, int subGameId)
        {
            ReelsEngineConfig config;
            // The lookup is locked, but the load below runs outside the lock, so concurrent first
            // calls for one id can each load, and the later store replaces the earlier one.
            lock (sm_configs)
            {
                if (sm_configs.TryGetValue(subGameId, out config))
                    return config;
            }
            // Always forced, so Load reads from content instead of returning null.
            config = LoadInternal(game, subGameId, true);
            lock (sm_configs)
            {
                sm_configs[subGameId] = config;
            }
            return config;
        }

        public static T GetCustomConfig<T>(int subGameId) where T : ICustomGameConfig, new()
        {
            ICustomGameConfig config;
            if (custom_configs.TryGetValue(subGameId, out config))
                return (T)config;
            config = new T();
            JObject jO;
            if (custom_configs_json.TryGetValue(subGameId, out jO))
                config.Load(jO);
            // Once cached, the pending JSON is removed because later calls return the cached
            // object.
            custom_configs.Add(subGameId, config);
            custom_configs_json.Remove(subGameId);
            return (T)config;
        }

        private static ReelsEngineConfig LoadInternal(Game game, int subGameId, bool force)
        {
            // Load up the default configuration if needed.
            if (LoadDefaultConfig(game, subGameId, force)) return null;

            // The default is cloned so that a subgame's JSON overrides apply only to its own copy
            // and never change the shared default.
            ReelsEngineConfig returnConfig = _defaultConfig.Clone();
            string configName = string.Format("game_config_{0}.json", subGameId);
            var assetsName = string.Format(GAME_COMMON_PATTERN, subGameId);
            // A missing subgame JSON yields null, not the plain default.
            JObject jsonObject = Load(game, subGameId, configName, assetsName, force);
            if (jsonObject == null) return null;
            // Load the specific config.
            returnConfig.Load(jsonObject);
            return returnConfig;
        }

        /// <summary>
        /// Returns true on failure and false when the default is present or was just loaded. This
        /// inverted sense is what LoadInternal relies on.
        /// </summary>
        protected static bool LoadDefaultConfig(Game game, int subGameId, bool force)
        {
            // Load up the default configuration if needed.
            if (_defaultConfig == null)
            {
                lock (sm_lock)
                {
                    // Check if we need to load it in
                    if (_defaultConfig == null)
                    {
                        var newDefaultConfig = new ReelsEngineConfig();
                        // An empty assets name skips the per-subgame bundle, so the default is
                        // read from slot/nre/default_config.json in the shared bundle.
                        JObject jsonObject = Load(game, subGameId, DEFAULT_CONFIG_PATTERN, string.Empty, force);
                        if (jsonObject == null) return true;
                        newDefaultConfig.Load(jsonObject);
                        // The default is published only after it is fully loaded, so other threads
                        // never see a half-filled config.
                        _defaultConfig = newDefaultConfig;
                    }
                }
            }

            return false;
        }

        private static JObject Load(Game game, int subGameId, string configName, string assetsName, bool force)
        {
            if (!force)
            {
                // Without force nothing is read, and callers treat the null as a missing config.
                return null;
            }
            return LoadLocal(game, subGameId, configName, assetsName);
        }

        private static JObject LoadLocal(Game game, int subGameId, string configName, string assetsName)
        {
            if (sm_contentManager == null)
            {
                lock (sm_lock)
                {
                    if (sm_contentManager == null)
                    {
                        // The shared game_common content manager is built once and reused for
                        // every subgame.
                        sm_contentManager = CompositeContentManager.Build(game, null, "game_common");
                    }
                }
            }

            if (!string.IsNullOrEmpty(assetsName))
            {
                // A per-subgame bundle is opened and disposed on each call.
                using (var gameCommonContentManager = CompositeContentManager.Build(game, null, assetsName))
                {
                    var jSon = LoadJsonFromFile(gameCommonContentManager, CUSTOM_GAME_CONFIG);
                    lock (custom_configs_json)
                    {
                        // Only the first custom JSON read for a subgame is kept, and a missing
                        // file adds nothing.
                        if (jSon !=null && !custom_configs_json.ContainsKey(subGameId))
                            custom_configs_json.Add(subGameId, jSon);
                    }
                    jSon = LoadJsonFromFile(gameCommonContentManager, SLOT_GAME_CONFIG);
                    // A game_config.json in the subgame's own bundle takes precedence over the
                    // shared slot/nre/game_config_{id}.json.
                    if (jSon != null)
                        return jSon;
                }
            }
            return LoadJsonFromFile(sm_contentManager, "slot/nre/" + configName);
        }

        protected static JObject LoadJsonFromFile(IContentManager contentManager, string fileName)
        {
            // A null content manager or a missing file both yield null instead of an exception.
            var file = contentManager?.OpenStream(fileName);
            if (file == null)
            {
                return null;
            }
            // Disposing the reader also closes the opened stream.
            using (var sr = new StreamReader(file))
            {
                return JsonConvert.DeserializeObject<JObject>(sr.ReadToEnd());
            }
        }

        /// <summary>
        /// Unlike GetCustomConfig, this neither caches the result nor removes the pending JSON, so
        /// each call builds a new instance unless the id was already cached.
        /// </summary>
        public T LoadCustomConfig<T>(int subGameId) where T:ICustomGameConfig, new()
        {
            ICustomGameConfig config;
            if (custom_configs.TryGetValue(subGameId, out config))
                return (T)config;
            var returnConfig = new T();
            JObject jO;
            if (custom_configs_json.TryGetValue(subGameId, out jO))
                returnConfig.Load(jO);
            return returnConfig;
        }
    }
}
namespace ZALVETIA.Machines.VideoSlot.NRE
{
    using System;
    class BounceState
    {
        private float m_startOffset;
        private float m_stopOffset;
        private int m_injectionIndex;
        /// <summary>
        /// Offset for each frame of the bounce, with one more entry than the frame count so that
        /// the last entry is the exact stop offset.
        /// </summary>
        private float[] m_steps;

        public int GetInjectionIndex()
        {
            return m_injectionIndex;
        }

        public int GetStepsCount()
        {
            return m_steps.Length;
        }

        public float GetStep(int i)
        {
            return m_steps[i];
        }

        public float GetStopOffset()
        {
            return m_stopOffset;
        }

        /// <summary>
        /// Marks a local peak or trough. The neighbours are clamped at both ends, so the first and
        /// last steps compare equal to themselves and never count.
        /// </summary>
        public bool IsBounceStep(int step)
        {
            float lastValue = m_steps[Math.Max(step - 1, 0)];
            float currentValue = m_steps[step];
            float nextValue = m_steps[Math.Min(step + 1, m_steps.Length - 1)];

            return (lastValue < currentValue && currentValue > nextValue) || (lastValue > currentValue && currentValue < nextValue);
        }

        public BounceState(float duration, float destinationMultiplier, float durationRatio,
                int bounceIcons, float currentOffset, float currentSpeed, float iconHeight, float fps)
        {
            m_startOffset = currentOffset;
            // The stop position is measured in whole icons past the icon currently under the
            // offset. With an offset of 250, an icon height of 100 and one bounce icon, moving
            // forward gives currentIndex 2, an injection index of 4 and a stop offset of 400.
            int currentIndex = (int)(currentOffset / iconHeight);
            // The sign of the speed sets the direction, so a negative speed places the stop
            // bounceIcons + 1 icons behind.
            int injectionDirection = currentSpeed > 0 ? bounceIcons + 1 : -(bounceIcons + 1);
            m_injectionIndex = currentIndex + injectionDirection;
            m_stopOffset = m_injectionIndex * iconHeight;

            // Frames are truncated to an integer; a duration of 0.5 at 60 fps gives 30 frames and
            // 31 offsets.
            int steps = (int)(duration * fps);
            m_steps = new float[steps + 1];

            for (int i = 0; i < steps; i++)
            {
                // Animation step
                m_steps[i] = Calculate(i, steps, m_startOffset, m_stopOffset);
            }
            m_steps[steps] = m_stopOffset; // Set the last step manually because the BackXXX formula is incorrect around X=Q

            // Smooth out the animation if we intersect the stop time
            float maxSpeed = currentSpeed / fps;
            // Clamping keeps the first frames from moving faster than the reel was already
            // travelling.
            Smooth(maxSpeed);
        }

        private void Smooth(float maxSpeed)
        {
            // The limit is in offset units per frame, for example a speed of 1200 at 60 fps gives
            // 20.
            float speedDelta = Math.Abs(maxSpeed);
            float acceleratedWaveAmount = 0;
            for (int i = 1; i < m_steps.Length; i++)
            {
                float stepDelta = m_steps[i] - m_steps[i - 1];
                // Each delta is measured from the previous entry as already clamped, so one clamp
                // can push later frames over the limit as well.
                if (Math.Abs(stepDelta) > speedDelta)
                {
                    // A clamped frame always moves by the signed reel speed, so a step of 35
                    // becomes previous + 20 in the direction of travel, even if the eased curve
                    // was heading the other way.
                    m_steps[i] = m_steps[i - 1] + maxSpeed;
                    acceleratedWaveAmount += stepDelta - maxSpeed;
                }
            }
        }

        private float Calculate(float time, float totalTime, float startValue, float endValue)
        {
            // The overshoot factor is fixed at 1.2, so the curve passes the stop offset and comes
            // back to it.
            return BackEaseOut(time, startValue, endValue - startValue, totalTime, 1.2f);
        }

        private float BackEaseOut(float t, float b, float c, float d, float s = 1.2f)
        {
            float z1 = c;
            // z2 runs from -1 at t = 0 to 0 at t = d. At -1 the bracket is 1 · (-(s+1) + s) + 1 =
            // 0, which gives b, and at 0 it is 1, which gives b + c.
            float z2 = t / d - 1;
            return z1 * (z2 * z2 * ((s + 1) * z2 + s) + 1) + b;
        }
    }
}
