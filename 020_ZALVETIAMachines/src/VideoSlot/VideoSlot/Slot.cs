/*
 * Drives the reel area of a video slot machine: it builds the scene from package content, connects
 * a reels engine to one scene object per reel, and turns spin results into reel stops,
 * anticipation effects and win-line animations. The expected order is Init(packageName, subType)
 * to build the scene, lines and buttons, then Init(StartGameResponse, subGameId) to create icons
 * and then reels, then Load to fetch sprites and videos. After that come Spin and Stop, then
 * ShowWinResults, with Update called every frame to advance the engine and the current lines
 * animation. Icon arrays, the lines cache and the anticipation map are shared across these calls,
 * and listeners learn of progress through the public events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Renderers;
using Evtero.Scene.V1;
using Evtero.Scene.V1.Builders.V1;
using Evtero.Scene.V2;
using Evtero.Video;
using Evtero.Sprite;
using ZALVETIA.Machines.Shared;
using System.Linq;
using ZALVETIA.Machines.VideoSlot.NRE.Config;
using ZALVETIA.Machines.VideoSlot.NRE;
using Evtero.Ext.Utils;
using Slots.Common.API.Model.Machine;
using Slots.Common;
using MUtils = Evtero.Ext.Utils;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    /// <summary>
    /// Owns the scene, reels engine, video players, activators and anticipation items it creates,
    /// and releases them in Dispose. Unload only drops sprite sheets and video decoders, so Load
    /// can fetch them again.
    /// </summary>
    public class Slot : IDisposable
    {
        /// <summary>
        /// Rows per reel and the reel count are static, so every Slot instance shares them. Init
        /// overwrites IconsCount from the Glb IconsCount value, or sets 3 when it is absent.
        /// Positions are flattened as pos = y * ReelsCount + x, so with 5 reels pos 7 is reel 2,
        /// row 1.
        /// </summary>
        public static int IconsCount = 3;
        public static int ReelsCount = 5;

        /// <summary>
        /// Auto-spin lowers the all-lines flash cycles from 4 to 2. It also makes a no-win result
        /// wait until its delay has finished before going idle.
        /// </summary>
        protected bool IsAutoSpin = false;
        public void SetAutoSpinMode(bool value)
        {
            IsAutoSpin = value;
            AllLinesAnimationsCycles = IsAutoSpin ? 2 : 4;
        }

        static protected readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof(Slot).Name, null);

        /// <summary>
        /// Placeholder ids are formatted with the 1-based row first and the 1-based reel second;
        /// for example, row 1 of reel 3 is formatted from (1, 3).
        /// </summary>
        private const string IconPlaceholderPattern = "slot{0}{1}.placeholder";

        /// <summary>
        /// Icon id that FillVideos looks for in the view reels when an expanding wild is
        /// configured.
        /// </summary>
        public const int WILD_ICON = 2;

        public delegate void LineButtonPressedEventHandler(int lineIndex);

        public event LineButtonPressedEventHandler LineButtonPressed;

        public delegate void ReelEventHandler(int reelIndex);

        public event ReelEventHandler ReelTouched;

        public event ReelEventHandler ReelStopped;

        public event ReelEventHandler ReelStartAnticipating;

        public event ReelEventHandler ReelStartBounce;
        public event Action SlotStopped;
        public event Action SwipeSpin;
        public event Action<IBonusAction> StartBonusGame;
        public event Action<IScattterAction> StartScatter;

        public event Action<IBeforeLinesAnimationAction> BeforeLinesAnimation;

        public event Action Idle;

        public event Action LinesAnimationStarted;

        public event Action LinesCycleAnimationStarted;

        /// <summary>
        ///
        ///
        /// <para>arg1 - the array of identifiers of icons, they follow the pattern: iconId = (y * ReelsCount) + x</para>
        ///
        /// <para>arg2 - contains identifiers of icons from paytable config</para>
        ///
        /// <para>arg3 - reels configuration</para>
        ///
        /// <para>arg4 - <c>true</c> if the wild expanded in this win results, <c>false</c> otherwise </para>
        /// </summary>
        public event Action<int[], List<int>, List<List<int>>, bool> WinLineAnimationStarted;

        public event Action<int[], List<int>, List<List<int>>> WinLineAnimationStoped;

        public SceneObject Scene => m_scene;

        public SlotSceneObject SlotSceneObject => m_slotSceneObject;

        public ReelSceneObject[] ReelsSceneObjects => m_reelsSceneObjects;

        /// <summary>
        /// Created on first use, so a slot without an anticipation config value iterates an empty
        /// list rather than a null one.
        /// </summary>
        protected List<int> AnticipationIndexes =>
            m_configAnticipationIndexes ?? (m_configAnticipationIndexes = new List<int> { });
        /// <summary>
        /// Number of times all drawn win lines blink together before the per-line sequence; only
        /// SetAutoSpinMode changes it.
        /// </summary>
        private int AllLinesAnimationsCycles = 4;

        public ZALVETIA.Machines.PluginConfiguration Configuration { get; private set; }

        public Vector2D[] IconsOffsets
        {
            get
            {
                return m_iconsOffsets;
            }
            set
            {
                m_iconsOffsets = value;
            }
        }
        /// <summary>
        /// Anticipation items keyed by icon id. Init replaces this map with InitAnticipator's
        /// result, and Dispose disposes every item and sets the field to null.
        /// </summary>
        protected Dictionary<int, AnticipationItem> m_anticipationMap = new Dictionary<int, AnticipationItem>();

        private const int FramesPerSecond = 50;
        protected const int ToMilliseconds = 20;
        /// <summary>
        /// Milliseconds shown for a result with no win lines, and also the pause before a line
        /// tooltip starts to fade.
        /// </summary>
        private const int NoWinLinesDelay = 2 * 1000;
        private const int LineFadeIn = 200;
        private const int LineFadeOut = 220;
        private const int LineDelay = 80;
        /// <summary>
        /// One line blink is a 220 ms fade, an 80 ms pause, a 200 ms fade and an 80 ms pause, 580
        /// ms in all. The value is also passed to VideoDurationAction as the cycle length.
        /// </summary>
        private const int LineCycle = LineFadeIn + LineFadeOut + LineDelay * 2;
        /// <summary>
        /// Repeats used when a win line has no icon video, giving 5 × 580 = 2900 ms for that line.
        /// </summary>
        private const int LineAnimationCycles = 5;
        private const int BonusLineAnimationCycles = 1;
        private const int ScatterLineAnimationCyclesDefault = 2;

        protected Slots.Common.SlotsGame m_game;
        private SceneObject m_scene;
        private SlotSceneObject m_slotSceneObject;
        private LinesSceneObject m_linesSceneObject;
        private AnimatedIconSceneObject m_animatedIcons;
        protected ReelSceneObject[] m_reelsSceneObjects;
        private Evtero.Graphics.Effects.Effect m_videoConversionEffect;
        private Evtero.Scene.V1.Widgets.Button[] m_lineButtons;
        private SceneObject[] m_lineButtonLocks;
        protected SpriteRenderer[] m_icons;
        private int[] m_iconsMapping;
        private int[] m_iconsTypes;
        protected SortedDictionary<int, int> m_iconMap = new SortedDictionary<int, int>();
        private Vector2D[] m_iconsOffsets;
        protected VideoPlayer[] m_videos;
        private int m_scatterLineAnimationCycles;
        /// <summary>
        /// Common content manager used for every scene, sprite, JSON and video load in this class.
        /// </summary>
        protected IContentManager td = null;
        protected readonly Slots.Common.Screen.IDispatcher _dispatcher;
        private ExpandingWild m_expandingWild;
        private int _gameSubTypeId;

        private SpriteRenderer m_lineSprite = null;
        private int m_linesCount;
        /// <summary>
        /// Lines built by LinesMngr, keyed by zero-based line index. Each line is built once, and
        /// later requests only reset its color.
        /// </summary>
        private Dictionary<int, ZALVETIA.Machines.VideoSlot.LinesEngine.Line> m_linesCache = new Dictionary<int, ZALVETIA.Machines.VideoSlot.LinesEngine.Line>(15);
        private float m_lineWidth = 6.0f;
        private Rectangle m_slotArea;
        /// <summary>
        /// When false, Update stops stepping the lines animation, which freezes it in place without
        /// ending it.
        /// </summary>
        private bool m_linesActionActive = true;
        private bool m_controlsEnabled = true;
        /// <summary>
        /// Only stores the dependencies and creates a provisional ExpandingWild. Init later
        /// replaces it with the result of its Create call, and a null result turns the
        /// expanding-wild paths off everywhere.
        /// </summary>
        public Slot(Slots.Common.SlotsGame game, IContentManager commonContentManager, Slots.Common.Screen.IDispatcher dispatcher)
        {
            m_game = game;
            td = commonContentManager;
            _dispatcher = dispatcher;
            m_expandingWild = new ExpandingWild(_dispatcher);
        }
        protected ZALVETIA.Machines.VideoSlot.NRE.ReelsEngine m_reelEngine;

        /// <summary>
        /// Returns null when no video player was loaded for the icon, which lets FillVideos fall
        /// back to a sprite. The position is the reel's world position for the row plus the
        /// per-icon offset from slot/icons.json.
        /// </summary>
        protected IconVideo CreateIconVideo(int icon, int pos)
        {
            VideoPlayer videoPlayer = m_videos[icon];
            if (videoPlayer == null)
                return null;

            int x = pos % ReelsCount;
            int y = pos / ReelsCount;

            ReelSceneObject reel = m_reelsSceneObjects[x];
            Vector2D position = reel.GetIconWorldPosition(y) + IconsOffsets[icon];

            return new IconVideo(videoPlayer, m_game, icon, x, y, position);
        }

        protected SceneObject GetIconPlaceholder(int x, int y)
        {
            return m_reelsSceneObjects[x].GetIconPlaceholder(y);
        }

        /// <summary>
        /// Both fades interpolate between the line color and the same color with alpha 0, pushing
        /// each value into the line through SetColor. The returned sequence lasts LineCycle ms, and
        /// ShowWinResults either repeats it or runs it in parallel with the other lines.
        /// </summary>
        private AbstractIntervalAction CreateLineAnimation(WinLine line, Color color)
        {
            Color endColor = color;
            Color startColor = endColor;
            startColor.A = 0;

            var fadeIn = new InterpolateIntervalAction<Color>().
                WithParameters(LineFadeIn, endColor, startColor, Color.LinearInterpolation);
            var fadeOut = new InterpolateIntervalAction<Color>().
                WithParameters(LineFadeOut, startColor, endColor, Color.LinearInterpolation);

            fadeIn.ValueChange += line.SetColor;
            fadeOut.ValueChange += line.SetColor;

            var emptyAction = new EmptyIntervalAction(LineDelay);

            return new SequenceInterval(fadeOut, emptyAction, fadeIn, emptyAction);
        }

        /// <summary>
        /// Returns the sound list of the first item currently in anticipation. Returns null when
        /// the map is empty or no item is anticipating. Dictionary enumeration order decides which
        /// item counts as first when several are active.
        /// </summary>
        public List<string> AnticipationSounds
        {
            get
            {
                if (m_anticipationMap.Count == 0)
                {
                    return null;
                }
                foreach (var iter in m_anticipationMap)
                {
                    if (iter.Value.IsAnticipation)
                    {
                        return iter.Value.AnticipationSounds;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Must run before the StartGameResponse overload and before Load, because it builds
        /// m_scene, the slot touch area, the lines manager and the line buttons that those calls
        /// use. Line buttons are shown only when the device screen does not need its borders cut.
        /// </summary>
        public virtual void Init(string packageName, int gameSubTypeId)
        {
            var game = m_game;
            m_showLineButtons = !game.DeviceScreen.NeedToCutBorders;
            // Configuration is read from the package storage, which is disposed as soon as the
            // values have been loaded.
            using (var packageStorage = ZALVETIA.Machines.Shared.Utils.GetPackageStorage(game.Platform, packageName))
            {
                Configuration = new ZALVETIA.Machines.PluginConfiguration(packageStorage.Value);
            }
            Stopwatch sw = new Stopwatch();
            sw.Start();

            _ = sw.Elapsed;
            SceneBuilder scene = new SceneBuilder();

            var sceneResource = td.Load<Evtero.Resource.Scene.V1.SceneResource>("slot/scene.object");
            m_scene = scene.BuildScene(game, td, sceneResource);

            ZALVETIA.Machines.Shared.Utils.AddIpadScale(m_scene.TransformModel);
            // On iPad the scene scale is kept in m_scale, so that win squares, reels and the
            // expanding wild can map placeholder positions to scaled coordinates. The scene is
            // also moved up by 5 units.
            if (ZALVETIA.Machines.Shared.Utils.IsIPad)
            {
                m_scale = m_scene.TransformModel.Scale;
                m_scene.TransformModel.Position += new Evtero.Vector2D(0, -5);
            }

            // The scene's first child is treated as the background, and its size becomes the scene
            // size.
            SceneObject bg = m_scene.Children[0];
            m_scene.Size = bg.Size;
            var iconsCountText = Configuration.GetValue(ZALVETIA.Machines.ConfigurationSectionType.Glb, "IconsCount");
            if (!string.IsNullOrEmpty(iconsCountText))
            {
                IconsCount = Convert.ToInt32(iconsCountText);
            }else{
                IconsCount = 3;
            }



            // The anticipation value is a comma-separated list of icon ids, e.g. "2,7" creates
            // items for icons 2 and 7. An entry that is not an integer makes int.Parse throw. It
            // must be parsed before InitAnticipator, which reads AnticipationIndexes.
            var anticipationVerLinesText = Configuration.GetValue(ZALVETIA.Machines.ConfigurationSectionType.Glb, "anticipation");
            if (!string.IsNullOrEmpty(anticipationVerLinesText))
            {
                var values = anticipationVerLinesText.Split(',');
                m_configAnticipationIndexes = values.Select(int.Parse).ToList();
            }

            m_anticipationMap = InitAnticipator(m_scene, td);
            // Create receives m_scale, so it has to run after the iPad scale is captured. A
            // non-null result gets the wild icon id, the reel count and a handler for the start of
            // the lines cycle.
            m_expandingWild = m_expandingWild.Create(Configuration, m_game, td, m_scene, m_scale);
            if (m_expandingWild != null)
            {
                m_expandingWild.WildIcon = WILD_ICON;
                m_expandingWild.ReelsCount = ReelsCount;
                LinesCycleAnimationStarted += m_expandingWild.OnLinesCycleAnimationStarted;
            }

            // A missing or non-numeric value falls back to 2 scatter animation cycles.
            if (!Int32.TryParse(Configuration.GetValue(ZALVETIA.Machines.ConfigurationSectionType.Glb, "scatterLineAnimationCycles"), out m_scatterLineAnimationCycles))
            {
                m_scatterLineAnimationCycles = ScatterLineAnimationCyclesDefault;
            }

            _ = sw.Elapsed;

            m_scene.RenderStates.Effect = new Evtero.Graphics.Effects.VertexColor(m_game.RenderSupport);

            // The slot scene object receives the swipe touches. CalcSlotsArea needs this object to
            // exist and uses IconsCount, so it comes after the IconsCount read.
            m_slotSceneObject = new SlotSceneObject(game, td);
            m_slotSceneObject.Touch += OnSlotTouch;
            m_scene.AddChild(m_slotSceneObject);
            m_FreeSpinsBg = m_scene.FindById<SceneObject>("machinefree.sprite");
            CalcSlotsArea();
            m_linesSceneObject = new LinesSceneObject(game, td);
            m_animatedIcons = new AnimatedIconSceneObject(game, td);
            // Lines draw one step above the placeholder named by GetLinesPlaceholderName, and
            // animated icons draw above everything else under the same parent.
            var linesPlaceholder = m_scene.FindById<SceneObject>(GetLinesPlaceholderName());
            m_linesSceneObject.DrawOrder = linesPlaceholder.DrawOrder + 1;
            m_animatedIcons.DrawOrder = int.MaxValue;
            linesPlaceholder.Parent.AddChild(m_linesSceneObject);
            linesPlaceholder.Parent.AddChild(m_animatedIcons);

            _ = sw.Elapsed;

            // Precalculated lines are tried first from the main content, then from a separate
            // calculated_lines package whose file name ends with the sub-type id. That package
            // content manager is disposed right after the load.
            var calculatedLinesConfig = td.Load<Newtonsoft.Json.Linq.JObject>(GetCalculatedLinesFileName());
            if (calculatedLinesConfig == null)
            {
                var packageContentManager = ZALVETIA.Machines.Content.CompositeContentManager.Build(m_game, "calculated_lines");
                if (packageContentManager != null)
                {
                    var calculatedFile = string.Format("calculated_lines{0}.json", gameSubTypeId);
                    calculatedLinesConfig = packageContentManager.Load<Newtonsoft.Json.Linq.JObject>(calculatedFile);
                    packageContentManager.Dispose();
                }

            }
            if (calculatedLinesConfig != null)
            {
                Log.Debug("initializing LinesMngr with precalculated lines config");
                ZALVETIA.Machines.VideoSlot.LinesEngine.LinesMngr.InitPrecalculated(calculatedLinesConfig);
            }
            else
            {
                // Without precalculated lines, line geometry is computed from the icon
                // placeholders. Width example: a 1024×768 container gives 768 / 96 + 2 = 10.
                var linesConfig = td.Load<Newtonsoft.Json.Linq.JObject>(GetLinesConfigFileName());
                Size screenSize = m_scene.FindById<SceneObject>("container").Size;
                int lineWidth = Math.Min(screenSize.Width, screenSize.Height) / 96 + 2;
                ZALVETIA.Machines.VideoSlot.LinesEngine.LinesMngr.Init(m_scene, IconPlaceholderPattern, lineWidth, 1.0f, linesConfig);
                Log.Debug("initializing LinesMngr: screen width=" + screenSize.Width + ", screen height=" + screenSize.Height + ", lineWidth=" + lineWidth);
            }

            _ = sw.Elapsed;

            // The optional slot/slot.json can override LineWidth, which is used later for built
            // lines and win squares.
            var config = td.Load<Newtonsoft.Json.Linq.JObject>("slot/slot.json");
            if (config != null)
                LoadConfig(config);

            _ = sw.Elapsed;

            // The line renderer gets its sprite sheet only in Load.
            LineSprite = new SpriteRenderer();

            // The button count comes from LinesMngr, which knows it only after one of its Init
            // calls above.
            InitLinesButtons(ZALVETIA.Machines.VideoSlot.LinesEngine.LinesMngr.GetLinesCount());

            HideOldFreeSpins();
            EnableControls(true);
        }

        /// <summary>
        /// Builds one AnticipationItem per configured anticipation icon. A duplicate icon id in the
        /// config makes Dictionary.Add throw.
        /// </summary>
        protected virtual Dictionary<int, AnticipationItem> InitAnticipator(Evtero.Scene.V2.SceneObject scene, IContentManager cm)
        {
            var anticipationMap = new Dictionary<int, AnticipationItem>();
            foreach (int icon in AnticipationIndexes)
            {
                anticipationMap.Add(icon, new AnticipationItem(Configuration, m_game, cm, scene, icon, 5, null));
            }
            return anticipationMap;
        }

        /// <summary>
        /// Icons are created before reels because CreateReels passes the icon renderers, mapping
        /// and offsets to every ReelSceneObject.
        /// </summary>
        public virtual void Init(Slots.Common.API.Model.Machine.StartGameResponse config, int subGameId)
        {
            CreateIcons(config);
            CreateReels(config, subGameId);
        }

        private List<int> m_configAnticipationIndexes;

        /// <summary>
        /// Hides whichever of the three free-spins objects are found in the scene; ids the scene
        /// does not contain are skipped.
        /// </summary>
        protected virtual void HideOldFreeSpins()
        {
            List<SceneObject> oldFreeSpins = new List<SceneObject>();
            oldFreeSpins.Add(m_scene.FindById<SceneObject>("freespins.sprite"));
            oldFreeSpins.Add(m_scene.FindById<SceneObject>("freespins.textsprite"));
            oldFreeSpins.Add(m_scene.FindById<SceneObject>("machinefree.sprite"));
            foreach (var iter in oldFreeSpins)
            {
                if (iter != null)
                {
                    iter.Visible = false;
                }
            }
        }

        /// <summary>
        /// Clears every event so its listeners are released. Then it disposes the anticipation
        /// items and the expanding wild, stops the activators, detaches the reel handlers before
        /// disposing the engine, and disposes the video players and the scene. LinesMngr is used
        /// through static calls, so its Deinit affects the lines state that Init set up.
        /// </summary>
        public virtual void Dispose()
        {
            ZALVETIA.Machines.VideoSlot.LinesEngine.LinesMngr.Deinit();

            SlotStopped = null;
            SwipeSpin = null;
            StartBonusGame = null;
            StartScatter = null;
            BeforeLinesAnimation = null;
            Idle = null;
            LinesAnimationStarted = null;
            LinesCycleAnimationStarted = null;
            WinLineAnimationStarted = null;
            WinLineAnimationStoped = null;
            LineButtonPressed = null;
            ReelTouched = null;
            ReelStopped = null;
            ReelStartAnticipating = null;
            ReelStartBounce = null;

            if (m_anticipationMap != null)
            {
                foreach (var iter in m_anticipationMap)
                {
                    iter.Value.Dispose();
                }
                m_anticipationMap.Clear();
                m_anticipationMap = null;
            }
            if (m_expandingWild != null)
            {
                m_expandingWild.Dispose();
            }

            if (m_activators != null)
            {
                foreach (ActionActivator activator in m_activators)
                {
                    activator.Stop();
                }
                m_activators.Clear();
            }

            // Handlers are removed from each engine reel before the engine is disposed; reels the
            // engine returns as null are skipped.
            if (m_reelEngine != null)
            {
                for (int i = 0; i < ReelsCount; i++)
                {
                    var reel = m_reelEngine.GetReel(i);
                    if (reel != null)
                    {
                        reel.EnterState -= OnReelEnterState;
                        reel.Bounce -= OnReelStartBounce;
                        reel.InjectIcons -= OnReelInjectIcons;
                        reel.ResetInjection -= OnReelResetInjection;
                    }
                }
                m_slotSceneObject.Touch -= OnSlotTouch;
                m_reelEngine.Stopped -= OnSlotStopped;
                m_reelEngine.Dispose();
                m_reelEngine = null;
            }

            if (m_videos != null)
            {
                foreach (VideoPlayer player in m_videos)
                {
                    if (player != null)
                        player.Dispose();
                }
            }

            m_linesCache.Clear();

            if (m_scene != null)
            {
                m_scene.Dispose();
                m_scene = null;
            }
            m_game = null;
        }

        /// <summary>
        /// Initializes the scene only once, then loads video players and icon sprite sheets that
        /// are not yet loaded. The null checks let it be called again after Unload.
        /// </summary>
        public virtual void Load()
        {
            if (!m_scene.IsInitialized)
            {
                m_scene.Initialize();
            }
            LoadVideos();
            LoadIcons();
            if (LineSprite.SpriteFrameSheet == null)
            {
                LineSprite.SpriteFrameSheet = td.Load<SpriteFrameSheet>("slot/line.sprite");
            }
        }
        /// <summary>
        /// Stops the animated icon videos, deinitializes the scene, drops video decoders while
        /// keeping the players, and disposes the icon and line sprite sheets. The objects
        /// themselves stay, so Load can fill them again.
        /// </summary>
        public virtual void Unload()
        {
            if (m_animatedIcons != null)
                m_animatedIcons.StopVideos();
            m_scene.Deinitialize();

            if (m_videos != null)
            {
                foreach (var video in m_videos)
                {
                    if (video != null)
                        video.VideoDecoder = null;
                }

            }

            if (m_icons != null)
            {
                foreach (var icon in m_icons)
                {
                    if (icon.SpriteFrameSheet != null)
                    {
                        icon.SpriteFrameSheet.Dispose();
                        icon.SpriteFrameSheet = null;
                    }
                }

            }

            if (LineSprite != null && LineSprite.SpriteFrameSheet != null)
            {
                LineSprite.SpriteFrameSheet.Dispose();
                LineSprite.SpriteFrameSheet = null;
            }
        }
        public virtual void Start()
        {
        }
        /// <summary>
        /// Shows and hides the active free spins background
        /// </summary>
        /// <param name="visible"></param>
        public virtual void FreeSpinsBgVisibility(bool visible)
        {
            // m_FreeSpinsBg is looked up by id in Init and stays null when the scene lacks that
            // object.
            if (m_FreeSpinsBg != null)
            {
                m_FreeSpinsBg.Visible = visible;
            }
        }

        protected virtual string GetLinesPlaceholderName()
        {
            return "bg.sprite";
        }

        protected virtual string GetCalculatedLinesFileName()
        {
            // The config value wins. The default applies only when GetValue returns null, not when
            // it returns an empty string.
            return Configuration.GetValue(ZALVETIA.Machines.ConfigurationSectionType.Glb, "linesCalculatedConfigFileName") ?? "slot/calculated_lines.json"; ;
        }

        protected virtual string GetLinesConfigFileName()
        {
            return Configuration.GetValue(ZALVETIA.Machines.ConfigurationSectionType.Glb, "linesConfigFileName") ?? "slot/lines_config.json"; ;
        }

        public void ShowLines(int count)
        {
            ClearLines();
            for (int i = 0; i < count; ++i)
                m_linesSceneObject.AddLine(GetLine(i));
        }

        public void SetLinesCount(int count)
        {

            // Buttons at or past the active count are held down; for example, count 10 with 20
            // buttons marks buttons 10–19 down. LineButtonStateChanged uses m_linesCount to keep
            // them down when they are released.
            m_linesCount = count;
            if (m_lineButtons != null) {
                for (int i = 0; i < m_lineButtons.Length; ++i)
                    m_lineButtons[i].Down = i >= count;
            }

        }

        private ZALVETIA.Machines.VideoSlot.LinesEngine.Line GetLine(int number)
        {
            // number is zero-based; ShowWinResults passes lineId - 1.
            ZALVETIA.Machines.VideoSlot.LinesEngine.Line cachedLine;
            if (!m_linesCache.TryGetValue(number, out cachedLine))
            {
                cachedLine = ZALVETIA.Machines.VideoSlot.LinesEngine.LinesMngr.BuildLine(number, m_lineSprite, m_lineWidth);
                m_linesCache.Add(number, cachedLine);
            }
            else
            {
                cachedLine.ResetColor();
            }
            return cachedLine;

        }
        /// <summary>
        /// Hides last lines buttons ang lines in session
        /// </summary>
        /// <param name="count"></param>
        public virtual void SetMaxLinesCount(int count, bool needShowLines)
        {
            // Does nothing when there are no line buttons, more than 40 of them, or lines are not
            // to be shown. Buttons at index count and above get a lock sprite, which is created
            // once per button and afterwards only shown or hidden.
            if (m_lineButtons != null)
            {
                if (m_lineButtons.Length > 40 || !needShowLines)
                {
                    return;
                }
                for (var i = 0; i < m_lineButtons.Length; ++i)
                {
                    if (i >= count)
                    {
                        if (m_lineButtonLocks[i] == null)
                        {

                            SpriteSceneObject button = new SpriteSceneObject(m_scene.Game, td)
                            {
                                SpriteName = "slot/lock.spr",
                            };
                            button.SpriteRenderer.HorizontalAlignment = Evtero.Renderers.HAlignment.Left;
                            button.Initialize();
                            // The lock is initialized before this line reads its current frame,
                            // and the frame's width becomes the origin X.
                            button.TransformModel.Origin = new Vector2D(
                                button.SpriteRenderer.SpriteFrameSheet.FrameArray[button.SpriteRenderer.Frame].Dimension.Width,
                                0);
                            button.DrawOrder = int.MaxValue;
                            m_lineButtonLocks[i] = button;
                            m_lineButtons[i].AddChild(button);
                        }
                        m_lineButtonLocks[i].Visible = true;
                    }
                    else
                    {
                        if (m_lineButtonLocks[i] != null)
                            m_lineButtonLocks[i].Visible = false;

                    }

                }
            }
        }

        public virtual void ClearLines()
        {
            // Empties the icon map, the drawn lines and the animated icons, and removes the
            // expanding-wild animation. If a lines animation is still running, it is ended and
            // every reel icon is made visible again, because win animations hide the icons under
            // their videos.
            m_iconMap.Clear();
            m_linesSceneObject.ClearLines();
            m_animatedIcons.ClearLines();
            if (m_expandingWild != null)
            {
                m_expandingWild.DestroyWildAnimation();
            }

            if (m_linesAnimation != null)
            {
                m_linesAnimation.End();
                m_linesAnimation = null;
                for (int i = 0; i < ReelsCount; ++i)
                {
                    var reelSceneObject = m_reelsSceneObjects[i];
                    for (int j = 0; j < IconsCount; ++j)
                    {
                        reelSceneObject.SetIconVisible(j, true);
                    }
                }
            }
        }

        public void EnableControls(bool enable)
        {
            if (m_lineButtons != null)
                foreach (var button in m_lineButtons)
                    button.IsTouchable = enable;
            // m_controlsEnabled also gates swipe spins in OnSlotTouch.
            m_controlsEnabled = enable;
        }

        /// <summary>
        /// Starts spin
        /// </summary>
        /// <param name="mode"></param>
        public void Spin(SpinType mode)
        {
            // Every anticipation item is reset and stopped before the engine starts. Each reel
            // scene object then takes its config from the engine, read after Start.
            foreach (var iter in m_anticipationMap)
            {
                iter.Value.ResetAnticipation();

                iter.Value.Stop();
            }
            m_reelEngine.Start(mode);
            for (var i = 0; i < m_reelsSceneObjects.Length; ++i)
                m_reelsSceneObjects[i].SetConfig(m_reelEngine.GetReelConfig(i));
        }

        /// <summary>
        /// Immediately stop slot
        /// </summary>
        public virtual void Stop()
        {
        }

        public bool AnticipationStarted { get; private set; }

        private bool isAnticipation = false;
        public bool IsAnticipation { get { return isAnticipation; } }

        public SpriteRenderer LineSprite
        {
            get { return m_lineSprite; }
            set { m_lineSprite = value; }
        }

        public float LineWidth
        {
            get { return m_lineWidth; }
            set { m_lineWidth = value; }
        }

        protected internal int ScatterLineAnimationCycles
        {
            get { return m_scatterLineAnimationCycles; }
            set { m_scatterLineAnimationCycles = value; }
        }

        public virtual void Stop(SpinResult result, bool force)
        {
            // Writes the result's view reels into each reel, then works out anticipation.
            // viewReels is indexed [row][reel]. A row or column the result lacks is logged, and
            // that slot of the reused icons array keeps its previous value.
            int count = m_reelEngine.GetReelsCount();
            bool[] anticipationFlags = new bool[count];
            bool anticipationApplied = false;
            if (result != null)
            {
                var viewReels = result.viewReels;
                int[] icons = new int[IconsCount];
                for (int i = 0; i < ReelsCount; i++)
                {
                    ReelSceneObject reel = m_reelsSceneObjects[i];
                    for (int j = 0; j < IconsCount; j++)
                    {
                        if (viewReels.Count > j)
                        {
                            var row = viewReels[j];
                            if (icons.Length > j && row.Count > i)
                            {
                                icons[j] = row[i];
                            }
                            else
                            {
                                Log.Debug("Possible unexpected icons count: " + icons.Length + " should be less than " + j);
                                Log.Debug("Possible unexpected rows count: " + row.Count + " should be less than " + i);
                            }
                        }
                        else
                        {
                            Log.Debug("Unexpected count of ViewReels: " + viewReels.Count + " should be less than " + j);
                        }
                    }
                    reel.SetSpinResult(icons);
                }
                //anticipations
                foreach (var iter in m_anticipationMap)
                {
                    // Only an item whose VerifyResult passes sets flags, and once
                    // anticipationApplied becomes true, later items are skipped. Example:
                    // FirstAnticipationReelIndex 1 and AnticipationIndexes {2,3,4} on 5 reels give
                    // flags F,F,T,T,T, and applied turns true at reel 2. If no reel index exceeds
                    // the first index, applied stays false and a later item may overwrite the
                    // flags.
                    if (iter.Value.VerifyResult(result) && !anticipationApplied)
                    {
                        for (int i = 0; i < count; ++i)
                        {
                            if (!anticipationApplied)
                            {
                                anticipationApplied = i > iter.Value.FirstAnticipationReelIndex;
                            }
                            if (anticipationFlags.Length > i)
                            {
                                anticipationFlags[i] = GetAnticipationFlagValue(i, iter.Value);
                            }
                            else
                            {
                                Log.Debug("Unexpected anticipation result.");
                            }
                        }
                    }
                }
            }

            // A forced stop ignores anticipation. Otherwise the flags are passed only when
            // anticipation was applied, and null is passed when it was not.
            if (force)
            {
                m_reelEngine.ForceStop();
            }
            else
            {
                m_reelEngine.Stop(anticipationApplied ? anticipationFlags : null);
            }
        }
        protected virtual bool GetAnticipationFlagValue(int reelIndex, AnticipationItem anticipationItem)
        {
            // A reel anticipates only when it lies after the first anticipation reel and is listed
            // in the item's anticipation indexes.
            return reelIndex > anticipationItem.FirstAnticipationReelIndex && anticipationItem.AnticipationIndexes.Contains(reelIndex);
        }

        protected virtual LinesEngine.Square CreateSquare(int pos, Color color)
        {
            // With an expanding wild, the square comes from it. Otherwise it is the placeholder's
            // position and size multiplied by m_scale; for example, a placeholder at (100, 40)
            // sized 120×110 with scale (2, 2) gives (200, 80, 240, 220).
            int x = pos % ReelsCount;
            int y = pos / ReelsCount;

            var sceneObject = m_reelsSceneObjects[x].GetIconPlaceholder(y);
            if (m_expandingWild != null)
            {
                return new LinesEngine.Square(LineSprite, m_expandingWild.CreateSquare(pos, ReelsSceneObjects), color, LineWidth);
            }
            var reelRect = new RectangleF(
                sceneObject.TransformModel.Position.X * m_scale.X,
                sceneObject.TransformModel.Position.Y * m_scale.Y,
                sceneObject.Size.Width * m_scale.X,
                sceneObject.Size.Height * m_scale.Y);

            return new LinesEngine.Square(LineSprite, reelRect, color, LineWidth);
        }
        protected bool IsFreeSpins(SpinResult result)
        {
            // A result counts as free spins when it reports at least one free spin.
            return result.freeSpins > 0;
        }

        private int CalcLineCost(WinLineResult line, int wildAmount, int scatterAmount, int bonusAmount)
        {
            // Sort key for win lines; a higher key plays earlier. Ordinary lines use their win
            // amount. Bonus lines get bonusAmount minus their line id, so lower ids rank higher
            // and every bonus line ranks above every ordinary win. Scatter lines get
            // GetScatterAmount, and wild lines get scatterAmount.
            if (line.wild)
            {
                return scatterAmount;
            }
            if (line.scatter)
            {
                return GetScatterAmount(wildAmount, scatterAmount);
            }
            if (line.bonus)
            {
                return bonusAmount - line.lineId;
            }
            return (int)line.winAmount;
        }

        protected virtual int GetScatterAmount(int wildAmount, int scatterAmount)
        {
            // Subclasses can override this to move scatter lines in the order; the default ignores
            // the wild amount.
            return scatterAmount;
        }
        /// <summary>
        /// Shows wins animation
        /// </summary>
        /// <param name="result"></param>
        public void ShowWinResults(SpinResult result)
        {
            // Builds one lines animation, stores it in m_linesAnimation for Update to step, and
            // decides when Idle fires. Any earlier m_linesAnimation is replaced without being
            // ended.
            var winLines = result.winLines;
            int countParalelAnimations = 0;
            AbstractIntervalAction action;
            // With no win lines there is only a 2000 ms wait, followed by the scatter action when
            // the result has a scatter. In auto-spin or free spins, Idle fires after that wait;
            // otherwise it fires as soon as the wait begins.
            if (winLines.Count == 0)
            {
                action = new EmptyIntervalAction(NoWinLinesDelay);

                if (result.scatter)
                {
                    var scatterAction = new ScattterAction(StartScatter, null, null);
                    action = new SequenceInterval(action, scatterAction);
                }
                if (IsAutoSpin || IsFreeSpins(result))
                {
                    action.Done += ToIdle;
                }
                else
                {
                    action.Beginning += ToIdle;
                }
            }
            else
            {
                // A PAYING scatter has the line count added to its sort key, and its scatter
                // action runs before its line animation rather than after it.
                bool payingType = false;
                if (result.scatter && string.Compare(result.scatterType, "PAYING") == 0)
                {
                    payingType = true;
                }

                var viewReels = result.viewReels;
                var parallelActions = new List<AbstractIntervalAction>(winLines.Count);
                var sequenceActions = new List<AbstractIntervalAction>(winLines.Count);
                var winLinesRes = new List<WinLine>(winLines.Count);

                AbstractIntervalAction bonusAction = null;
                AbstractIntervalAction scatterAction = null;
                int lineCount = 0;
                int winLineMaxAmount = 0;
                // lineCount and winLineMaxAmount are one above the largest line id and win, so the
                // derived keys beat every ordinary line. Example: max win 50 and max line id 9
                // give lineCount 10 and winLineMaxAmount 51. The scatter key is then 51 (61 if
                // paying), and a bonus key is 61 - lineId.
                foreach (var w in winLines)
                {
                    lineCount = Math.Max(lineCount, w.lineId);
                    winLineMaxAmount = Math.Max(winLineMaxAmount, (int)w.winAmount);
                }
                lineCount += 1;
                winLineMaxAmount += 1;
                int wildAmount = winLineMaxAmount + lineCount + 1;
                int scatterAmount = winLineMaxAmount;
                if (payingType)
                {
                    scatterAmount += lineCount;
                }
                int bonusAmount = winLineMaxAmount + lineCount;

                // Sorts in descending order of CalcLineCost. List.Sort is not stable, so lines
                // with equal keys may end up in any order.
                winLines.Sort((firstLine, secondLine) => CalcLineCost(secondLine, wildAmount, scatterAmount, bonusAmount) - CalcLineCost(firstLine, wildAmount, scatterAmount, bonusAmount));

                // paralel holds the bonus or scatter chain whose end triggers Idle; it is a
                // separate variable from parallel below.
                AbstractIntervalAction paralel = null;

                foreach (var winLine in winLines)
                {
                    AbstractIntervalAction action1;
                    SpriteRenderer[] icons;
                    // A line id of 0 or less has no drawn line. Such lines use yellow squares and
                    // stay out of the all-lines phase.
                    int lineIndex = winLine.lineId - 1;
                    ZALVETIA.Machines.VideoSlot.LinesEngine.Line line = null;
                    if (lineIndex >= 0)
                    {
                        line = GetLine(lineIndex);
                    }

                    int length = winLine.icons.Count;
                    ZALVETIA.Machines.VideoSlot.LinesEngine.Square[] squares = new ZALVETIA.Machines.VideoSlot.LinesEngine.Square[length];
                    List<IDrawableIcon> videos = new List<IDrawableIcon>(length);
                    List<int> iconsIds = new List<int>(length);
                    List<int> resultWinLineIcons = winLine.icons;

                    Color lineColor = (line != null) ? line.Color : Color.Yellow;

                    // Each winning position is split into reel x and row y, and its icon is read
                    // from viewReels[y][x]. A video or sprite and a highlight square are then
                    // prepared for it.
                    for (int icn = 0; icn < length; icn++)
                    {
                        var positionIndex = winLine.icons[icn];
                        int x = positionIndex % ReelsCount;
                        int y = positionIndex / ReelsCount;
                        int icon = viewReels[y][x];
                        iconsIds.Add(icon);

                        FillVideos(ref videos, icon, positionIndex, winLine, viewReels);
                        squares[icn] = CreateSquare(positionIndex, lineColor);
                    }
                    // The same drawables back both the drawn win line and the animated icon.
                    var drawableWinLine = new WinLine(LineSprite, line, squares, videos.ToArray());
                    var animatedIcon = new AnimatedIcon(videos.ToArray());
                    m_linesSceneObject.AddWinLine(drawableWinLine);
                    m_animatedIcons.AddAnimatedIcon(animatedIcon);
                    winLinesRes.Add(drawableWinLine);
                    var parallelAction = CreateLineAnimation(drawableWinLine, lineColor);
                    // Only lines that have a drawn line blink together in the all-lines phase.
                    if (line != null)
                    {
                        parallelActions.Add(parallelAction);
                    }
                    // Only the first bonus line gets its own step in the sequence; later bonus
                    // lines are drawn but not sequenced.
                    if (!winLine.bonus || bonusAction == null)
                    {
                        //find max video duration
                        List<IconVideo> iconVideos = new List<IconVideo>();
                        foreach (var video in videos)
                        {
                            IconVideo iv = video as IconVideo;
                            if (iv != null)
                                iconVideos.Add(iv);
                        }
                        // The longest icon video sets the length of the line's step. Without
                        // videos, the blink repeats LineAnimationCycles times.
                        if (iconVideos.Count > 0)
                        {
                            int maxVideoIndex = 0;
                            for (int i = 1; i < iconVideos.Count; ++i)
                            {
                                if (iconVideos[i].Duration > iconVideos[maxVideoIndex].Duration)
                                    maxVideoIndex = i;
                            }

                            action1 = new VideoDurationAction(iconVideos[maxVideoIndex], parallelAction, LineCycle);

                        }
                        else
                        {
                            action1 = new RepeatInterval(parallelAction, LineAnimationCycles);
                        }

                        // action2 keeps the unwrapped action, because action1 is reassigned below
                        // when bonus or scatter wrapping applies. Both handlers remove themselves
                        // from it, so each fires at most once.
                        var action2 = action1;
                        Action startHandler = null;
                        var tmpWinLine = winLine;
                        startHandler = () =>
                        {
                            action2.Beginning -= startHandler;
                            var expandedWildExist = m_expandingWild != null;
                            // When the result has a scatter, only scatter and bonus lines report
                            // start and stop; otherwise every sequenced line does.
                            if (result.scatter)
                            {
                                if (tmpWinLine.scatter || tmpWinLine.bonus)
                                {
                                    if (WinLineAnimationStarted != null)
                                    {
                                        WinLineAnimationStarted(iconsIds.ToArray(), resultWinLineIcons, viewReels, expandedWildExist);
                                    }
                                }
                            }
                            else
                            {
                                if (WinLineAnimationStarted != null)
                                {
                                    WinLineAnimationStarted(iconsIds.ToArray(), resultWinLineIcons, viewReels, expandedWildExist);
                                }
                            }

                        };
                        action1.Beginning += startHandler;
                        Action doneHandler = null;
                        doneHandler = () =>
                        {
                            action2.Done -= doneHandler;
                            if (result.scatter)
                            {
                                if (tmpWinLine.scatter || tmpWinLine.bonus)
                                {
                                    if (WinLineAnimationStoped != null)
                                    {
                                        WinLineAnimationStoped(iconsIds.ToArray(), resultWinLineIcons, viewReels);
                                    }
                                }
                            }
                            else
                            {
                                if (WinLineAnimationStoped != null)
                                {
                                    WinLineAnimationStoped(iconsIds.ToArray(), resultWinLineIcons, viewReels);
                                }
                            }
                        };
                        action1.Done += doneHandler;


                        // The first bonus line plays once and is then followed by the bonus
                        // action, which raises StartBonusGame; this chain becomes paralel.
                        if (winLine.bonus && bonusAction == null)
                        {
                            var bonusAct = new BonusAction(StartBonusGame);
                            action1 = new RepeatInterval(action1, BonusLineAnimationCycles);
                            action1 = new SequenceInterval(action1, bonusAct);
                            bonusAction = action1;
                            paralel = bonusAction;
                        }
                        // The first scatter line repeats m_scatterLineAnimationCycles times. A
                        // paying scatter runs its scatter action first; otherwise the action
                        // follows the repeats.
                        if (winLine.scatter && scatterAction == null)
                        {
                            var scttrAction = new ScattterAction(StartScatter, drawableWinLine, animatedIcon);
                            action1 = new RepeatInterval(action1, m_scatterLineAnimationCycles);
                            if (payingType)
                            {
                                action1 = new SequenceInterval(scttrAction, action1);
                            }
                            else
                            {
                                action1 = new SequenceInterval(action1, scttrAction);
                            }
                            scatterAction = action1;
                            paralel = scatterAction;
                        }

                        // While a line's step runs, the reel icons under its drawables are hidden
                        // so the animated icons take their place. Done shows them again and stops
                        // the videos.
                        action1.Beginning += () =>
                        {
                            foreach (var img in videos)
                            {
                                m_reelsSceneObjects[img.X].SetIconVisible(img.Y, false);
                            }

                            animatedIcon.StartVideo();
                        };

                        action1.Done += () =>
                        {
                            foreach (var img in videos)
                            {
                                m_reelsSceneObjects[img.X].SetIconVisible(img.Y, true);
                            }
                            animatedIcon.StopVideo();
                        };

                        action1.Beginning += () =>
                        {
                            animatedIcon.IsVisible = true;
                            drawableWinLine.IsVisible = true;
                        };

                        action1.Done += () =>
                        {
                            animatedIcon.IsVisible = false;
                            drawableWinLine.IsVisible = false;
                        };
                        // Each line step is followed by a zero-length action in the sequence.
                        sequenceActions.Add(action1);
                        sequenceActions.Add(new EmptyIntervalAction(0));
                    }
                }
                // fullAction plays the lines one after another, each drawn with all of its parts.
                var fullAction = new SequenceInterval(sequenceActions);

                fullAction.Beginning += () =>
                {
                    foreach (var iter in winLinesRes)
                    {
                        iter.SetDrawMode(WinLine.DrawMode.All);
                    }

                };
                AbstractIntervalAction parallel = null;
                // All lines that have a drawn line blink together AllLinesAnimationsCycles times
                // in line-only draw mode. LinesCycleAnimationStarted is raised when this phase
                // begins, and the lines are hidden when it ends.
                if (parallelActions.Count > 0)
                {
                    parallel = new RepeatInterval(new ParallelInterval(parallelActions), AllLinesAnimationsCycles);
                    parallel.Beginning += () =>
                    {
                        if (LinesCycleAnimationStarted != null)
                        {
                            LinesCycleAnimationStarted();
                        }
                        foreach (var iter in winLinesRes)
                        {
                            iter.SetDrawMode(WinLine.DrawMode.Line);
                            iter.IsVisible = true;
                        }
                    };
                    parallel.Done += () =>
                    {
                        foreach (var iter in winLinesRes)
                        {
                            iter.IsVisible = false;
                        }
                    };
                }
                // A scatter result without a scatter line still gets a scatter action, either
                // appended after the all-lines phase or standing alone.
                if (result.scatter && scatterAction == null)
                {
                    var scttrAction = new ScattterAction(StartScatter, null, null);
                    if (parallel != null)
                    {
                        parallel = new SequenceInterval(parallel, scttrAction);
                    }
                    else
                    {
                        parallel = scttrAction;
                    }
                    scatterAction = parallel;
                }

                AbstractIntervalAction actionAdditionalVideo = GetAdditionalVideoAction(result);
                AbstractIntervalAction delayAction = new EmptyIntervalAction(0);
                var actionOrdinaryWild = GetWildOrdinaryVideoAction(result);
                // The phases run in this order: the subclass's additional video, then the
                // all-lines phase alongside the ordinary wild video, then an expanding-wild delay
                // sized from the all-lines duration, then the per-line sequence. Without an
                // all-lines phase, only the per-line sequence runs.
                if (parallel != null)
                {
                    delayAction = SetDelay(parallel.DurationInMilliseconds);
                    action = new RepeatInterval(new SequenceInterval(
                        actionAdditionalVideo,
                        new EmptyIntervalAction(0),
                        new ParallelInterval(parallel, actionOrdinaryWild),
                        delayAction,
                        fullAction,
                        new EmptyIntervalAction(0)),
                        0);
                }
                else
                {
                    action = new RepeatInterval(fullAction, 0);
                }

                // Idle is chosen in this order. First, after the bonus or scatter chain ends.
                // Next, in auto-spin or free spins, after the expanding wild, the ordinary wild
                // video or the all-lines phase ends, each case also ending the whole animation.
                // Otherwise, when the all-lines phase begins.
                if (paralel != null)
                {
                    paralel.Done += ToIdle;
                }
                else if (IsAutoSpin || IsFreeSpins(result))
                {
                    if (m_expandingWild != null && delayAction.DurationInMilliseconds > 0)

                    {
                        EventUtils.SubscribeFireOnceEvent((Action attachAction) => { m_expandingWild.Done += attachAction; },
                        (Action detachAction) => { m_expandingWild.Done -= detachAction; },
                        () =>
                        {
                            m_linesAnimation.End();
                            ToIdle();
                        });

                    }
                    else if (actionOrdinaryWild.DurationInMilliseconds > 0)
                    {
                        EventUtils.SubscribeFireOnceEvent((Action attachAction) => { actionOrdinaryWild.Done += attachAction; },
                        (Action detachAction) => { actionOrdinaryWild.Done -= detachAction; },
                        () =>
                        {
                            m_linesAnimation.End();
                            ToIdle();
                        });
                    }
                    else
                    {
                        EventUtils.SubscribeFireOnceEvent((Action attachAction) => { parallel.Done += attachAction; },
                        (Action detachAction) => { parallel.Done -= detachAction; },
                        () =>
                        {
                            m_linesAnimation.End();
                            ToIdle();
                        });
                    }
                }
                else
                {
                    parallel.Beginning += ToIdle;
                }
                countParalelAnimations = parallelActions.Count;
            }

            // LinesAnimationStarted is raised at the start only when at least one drawn line
            // joined the all-lines phase.
            action.Beginning += () =>
            {
                if (countParalelAnimations > 0)
                {
                    LinesAnimationStarted();
                }
            };
            // When BeforeLinesAnimation has listeners, an action that informs them is placed ahead
            // of everything else.
            if (BeforeLinesAnimation != null)
            {
                action = new SequenceInterval(new BeforeLinesAnimationAction(BeforeLinesAnimation), action);
            };

            m_linesAnimation = action;
            m_linesAnimation.Begin();
        }

        protected void ToIdle()
        {
            // Raises Idle when it has listeners; it is used as a handler on the action boundaries
            // chosen in ShowWinResults.
            if (Idle != null)
            {
                Idle();
            }
        }

        protected virtual AbstractIntervalAction GetAdditionalVideoAction(SpinResult result)
        {
            // Hook for subclasses. The default zero-length action adds no time before the
            // all-lines phase.
            return new EmptyIntervalAction(0);
        }

        protected virtual AbstractIntervalAction GetWildOrdinaryVideoAction(SpinResult result)
        {
            return new EmptyIntervalAction(0);
        }

        protected virtual AbstractIntervalAction SetDelay(float duration)
        {
            // Without an expanding wild the delay is zero. Otherwise ExpandingWild derives it from
            // the reels and the all-lines duration in ms. A delay above zero also makes auto-spin
            // idle wait for the wild's Done.
            var delayAction = new EmptyIntervalAction(0);
            if (m_expandingWild != null)
            {
                delayAction = m_expandingWild.GetDelay(ReelsSceneObjects, duration);
            }

            return delayAction;
        }

        protected virtual void FillVideos(
            ref List<IDrawableIcon> videos,
            int icon, int pos, WinLineResult resultWinLine,
            List<List<int>> viewReels)
        {
            // Adds exactly one drawable per position. With an expanding wild, a wild anywhere in
            // the position's reel takes precedence: the reel is scanned from the top and the first
            // wild row is used. Example: pos 7 (reel 2) with column values 5, 2, 9 yields
            // CreateWildIconVideo(7, 1). Otherwise the icon's video is used, or a sprite when it
            // has none.
            int x = pos % ReelsCount;
            int y = -1;

            IconVideo iv = null;

            if (m_expandingWild != null)
            {
                foreach (var viewReelsRelyByX in viewReels)
                {
                    int iconAtReelsMatrix = viewReelsRelyByX[x];
                    y += 1;
                    if (iconAtReelsMatrix == WILD_ICON)
                    {
                        iv = m_expandingWild.CreateWildIconVideo(pos, y);
                        videos.Add(iv);
                        return;
                    }
                }
            }

            iv = CreateIconVideo(icon, pos);
            if (iv != null)
            {
                videos.Add(iv);
                return;
            }


            // by default - fill with sprite
            videos.Add(CreateSpriteIcon(icon, pos));
        }

        protected IDrawableIcon CreateSpriteIcon(int icon, int pos)
        {
            // Draws the icon id the reel currently displays at row y, placed the same way as
            // CreateIconVideo.
            int x = pos % ReelsCount;
            int y = pos / ReelsCount;

            ReelSceneObject reel = m_reelsSceneObjects[x];
            Vector2D position = reel.GetIconWorldPosition(y) + IconsOffsets[icon];
            return new SpriteIcon(m_icons, reel.DisplayedIcons[y], position, x, y);
        }

        /// <summary>
        /// Current lines animation. Update drops it once it is done, and ClearLines ends it early.
        /// </summary>
        private AbstractIntervalAction m_linesAnimation;

        /// <summary>
        /// At most one tooltip fade runs at a time; a new tooltip ends the previous activator.
        /// </summary>
        private ActionActivator m_tooltipActivator;

        private List<ActionActivator> m_activators = null;

        private Evtero.Scene.V2.SceneObject m_FreeSpinsBg;

        protected void AddActivator(ActionActivator actvtr, bool autostart = false)
        {
            // Activators are kept so that Dispose can stop them, and each removes itself from the
            // list when its action finishes. A null activator, or one without an action, is not
            // added, although the list is still created.
            if (m_activators == null)
            {
                m_activators = new List<ActionActivator>();
            }
            if (actvtr != null && actvtr.Action != null)
            {
                //remove activator when its action is done
                Action done = null;
                done = () =>
                {
                    actvtr.Action.Done -= done;
                    RemoveActivator(actvtr);
                };
                actvtr.Action.Done += done;
                m_activators.Add(actvtr);
                if (autostart)
                {
                    actvtr.Start();
                }
            }
        }
        protected void RemoveActivator(ActionActivator actvtr)
        {
            if (m_activators != null && actvtr != null)
            {
                m_activators.Remove(actvtr);
            }
        }

        public void Update(GameTime time)
        {
            // Advances the reels engine in seconds and copies every reel's offset to its scene
            // object. It then steps the lines animation in milliseconds unless lines are paused,
            // and drops the animation once it is finished. Both Init overloads must have run.
            float dt = (float)time.ElapsedTime.TotalSeconds;
            m_reelEngine.Update(dt);
            for (int i = 0; i < ReelsCount; i++)
            {
                ReelSceneObject reel = m_reelsSceneObjects[i];
                var col = m_reelEngine.GetReel(i);
                reel.Offset = col.GetOffset();
            }
            if (m_linesAnimation != null && m_linesActionActive)
            {
                m_linesAnimation.Step((float)time.ElapsedTime.TotalMilliseconds);
                if (m_linesAnimation.IsDone)
                {
                    m_linesAnimation = null;
                }
            }

        }

        public void ShowLineTooltip(int lineIndex, int levelNeededToUnlock)
        {
            Evtero.Scene.V1.Widgets.Button btn = m_lineButtons[lineIndex];
            // The arrow side depends on whether the button lies left of the slot area's horizontal
            // center, and a level of -1 means the line unlocks at max level. The tooltip stays
            // opaque for 2000 ms, fades out over 500 ms, and is then removed from the button.
            bool isOnLeftSide = btn.TransformModel.WorldTransform.Position.X < m_slotArea.X + m_slotArea.Width / 2;
            SceneObject tooltip = Tooltip.ShowTooltip(m_scene.Game, td, btn,
            isOnLeftSide ? "slot/leftarrow.spr" : "slot/rightarrow.spr", "TodaySHOP-Bold_1.fnt",
            levelNeededToUnlock == -1 ? "Unlocks at max level" : "Unlocks at level " + levelNeededToUnlock, btn.Size,
            isOnLeftSide ? HAlignment.Left : HAlignment.Right, isOnLeftSide);

            var anim = (new InterpolateIntervalAction<Color>()).WithParameters(
            500f,
            new Color(255, 255, 255),
            new Color(255, 255, 255, 0),
            Color.LinearInterpolation);
            anim.ValueChange += (Color v) => tooltip.TransformModel.Color = v;
            var delay = new EmptyIntervalAction(0);
            delay.DurationInMilliseconds = NoWinLinesDelay;
            var seqAct = new SequenceInterval(delay, anim);

            if (m_tooltipActivator != null)
                m_tooltipActivator.End();

            m_tooltipActivator = new ActionActivator(m_scene.Game.FramePulse, seqAct);
            m_tooltipActivator.Start();

            seqAct.Done += () =>
            {
                btn.RemoveChild(tooltip);
                m_tooltipActivator = null;
            };
        }

        private void LoadConfig(Newtonsoft.Json.Linq.JObject config)
        {
            // Only lineWidth is read; without it, the default width of 6 stays.
            Newtonsoft.Json.Linq.JToken prop = config["lineWidth"];
            if (prop != null)
                LineWidth = (float)prop;
        }

        private void LoadIconsConfig(Newtonsoft.Json.Linq.JObject config)
        {
            // Each entry gives an icon id and an [x, y] offset. Entries whose id falls outside the
            // offsets array, or whose vector is not two numbers, are ignored.
            Newtonsoft.Json.Linq.JArray offsets = config["offsets"] as Newtonsoft.Json.Linq.JArray;
            if (offsets != null)
            {
                foreach (Newtonsoft.Json.Linq.JObject offset in offsets)
                {
                    int id = (int)offset["id"];
                    Newtonsoft.Json.Linq.JArray vector = offset["offset"] as Newtonsoft.Json.Linq.JArray;
                    if (vector != null && vector.Count == 2 && id >= 0 && id < IconsOffsets.Length)
                    {
                        IconsOffsets[id].X = (float)vector[0];
                        IconsOffsets[id].Y = (float)vector[1];
                    }
                }
            }
        }

        private void CalcSlotsArea()
        {
            // The touch area spans from the row 1, reel 1 placeholder to the last row of the last
            // reel, plus one icon size. Example: first at (100, 50), last at (500, 250) and icons
            // 100×100 give (100, 50, 500, 300).
            var btmLeftSquare = m_scene.FindById<SceneObject>(string.Format(IconPlaceholderPattern, 1, 1));
            var topRightSquare = m_scene.FindById<SceneObject>(string.Format(IconPlaceholderPattern, IconsCount, ReelsCount));
            Vector2D btmLeft = btmLeftSquare.TransformModel.Position;
            Vector2D topRight = topRightSquare.TransformModel.Position;
            Size iconSize = btmLeftSquare.Size;
            m_slotArea = new Rectangle((int)btmLeft.X, (int)btmLeft.Y, (int)(topRight.X - btmLeft.X) + iconSize.Width, (int)(topRight.Y - btmLeft.Y) + iconSize.Height);
            m_slotSceneObject.TouchableArea = m_slotArea;
            m_slotSceneObject.IsTouchable = true;
        }

        private void CreateReels(Slots.Common.API.Model.Machine.StartGameResponse config, int subGameId)
        {
            // Creates the engine for the sub-game and subscribes to its stop and per-reel events.
            // It then builds one ReelSceneObject per reel over that reel's placeholders.
            ZALVETIA.Machines.VideoSlot.NRE.Config.Config.ReelsEngineConfig reelsEngineConfig = ReelsEngineConfigManager.GetConfig(m_game, subGameId);

            m_reelEngine = new ZALVETIA.Machines.VideoSlot.NRE.ReelsEngine(reelsEngineConfig);
            m_reelEngine.Stopped += OnSlotStopped;
            for (int i = 0; i < ReelsCount; i++)
            {
                var reel = m_reelEngine.GetReel(i);
                reel.EnterState += OnReelEnterState;
                reel.Bounce += OnReelStartBounce;
                reel.InjectIcons += OnReelInjectIcons;
                reel.ResetInjection += OnReelResetInjection;
            }
            m_reelsSceneObjects = new ReelSceneObject[ReelsCount];

            for (var i = 0; i < ReelsCount; ++i)
            {
                var iconPlaceholders = new SceneObject[IconsCount];
                for (int j = 0; j < IconsCount; j++)
                {
                    iconPlaceholders[j] = m_scene.FindById<SceneObject>(string.Format(IconPlaceholderPattern, j + 1, i + 1));
                }

                var reel = new ReelSceneObject(m_scene.Game, iconPlaceholders, m_icons, m_iconsMapping, m_iconsOffsets, reelsEngineConfig.staticConfig.reels[i], m_scale);
                var firstPlaceholderPosition = iconPlaceholders[0].TransformModel.Position;
                // The reel covers the first to the last placeholder, with positions truncated to
                // whole units; e.g. first Y 50, last Y 250 and icon height 100 give a height of
                // 300.
                var lastPlaceholderPosition = iconPlaceholders[IconsCount - 1].TransformModel.Position;
                firstPlaceholderPosition.X = (int)firstPlaceholderPosition.X;
                firstPlaceholderPosition.Y = (int)firstPlaceholderPosition.Y;
                lastPlaceholderPosition.X = (int)lastPlaceholderPosition.X;
                lastPlaceholderPosition.Y = (int)lastPlaceholderPosition.Y;
                Size firstPlaceholderSize = iconPlaceholders[0].Size;

                reel.TransformModel.Position = new Vector2D(firstPlaceholderPosition.X, firstPlaceholderPosition.Y);
                reel.Size =
                    new Size(firstPlaceholderSize.Width,
                    (int)lastPlaceholderPosition.Y + firstPlaceholderSize.Height - (int)firstPlaceholderPosition.Y);
                reel.DrawOrder = iconPlaceholders[0].DrawOrder;

                iconPlaceholders[0].Parent.AddChild(reel);

                // reelIndex copies i, because a lambda would otherwise capture the single loop
                // variable and see its final value.
                var reelIndex = i;
                ZALVETIA.Machines.Shared.Utils.BuildButton(reel, () => OnReelTouched(reelIndex), false);
                m_reelsSceneObjects[i] = reel;

                // The starting icons come from the first three rows of reelsToSpin at this reel's
                // column. The engine reel's current offset is applied before the icon at that
                // offset is injected into it.
                var reelToSpin = new int[3];
                for (int j = 0; j < reelToSpin.Length; j++)
                {
                    var row = config.reelsToSpin[j];
                    reelToSpin[j] = row[i];
                }
                var bounceColumn = m_reelEngine.GetReel(i);
                reel.Offset = bounceColumn.GetOffset();
                reel.SetSpinResult(reelToSpin);
                bounceColumn.Inject(reel.GetIconIndex(reel.Offset), 3);
            }
        }

        private void OnSlotStopped()
        {
            // Forwards the engine's Stopped event to SlotStopped.
            SlotStopped();
        }
        private void OnReelInjectIcons(int reelIndex, int offset)
        {
            m_reelsSceneObjects[reelIndex].InjectIcons(offset);
        }

        private void OnReelResetInjection(int reelIndex, int offset)
        {
            m_reelsSceneObjects[reelIndex].ResetInjection(offset);
        }

        private void OnReelEnterState(int reelIndex, ZALVETIA.Machines.VideoSlot.NRE.Reel.State state)
        {
            // A reel entering Stopping raises ReelStartAnticipating, and entering Stopped runs the
            // stop handling; other states are ignored.
            switch (state)
            {
                case ZALVETIA.Machines.VideoSlot.NRE.Reel.State.Stopping:
                    OnReelStartAnticipating(reelIndex);
                    break;
                case ZALVETIA.Machines.VideoSlot.NRE.Reel.State.Stopped:
                    OnReelStopped(reelIndex);
                    break;
            }
        }

        private void OnReelStartBounce(int reelIndex)
        {
            if (ReelStartBounce != null)
            {
                ReelStartBounce(reelIndex);
            }
        }

        private void OnReelStopped(int reelIndex)
        {
            // Anticipation items first play on the stopped reel, then each is stopped for that
            // reel, before listeners receive ReelStopped.
            UpdateAnticipationReel(reelIndex);

            if (m_anticipationMap != null)
            {
                foreach (var iter in m_anticipationMap)
                {
                    iter.Value.Stop(reelIndex);
                }
            }

            if (ReelStopped != null)
            {
                ReelStopped(reelIndex);
            }
        }

        private void OnReelStartAnticipating(int reelIndex)
        {
            if (ReelStartAnticipating != null)
            {
                ReelStartAnticipating(reelIndex);
            }
        }

        private void OnReelTouched(int reelIndex)
        {
            if (ReelTouched != null)
            {
                ReelTouched(reelIndex);
            }
        }

        public void SubstituteReelsIcon(int prevIcon, int icon)
        {
            // Redirects an icon id to another in the mapping passed to the reels;
            // ResetIconsMapping restores the identity mapping, index i to i.
            m_iconsMapping[prevIcon] = icon;
        }
        public void ResetIconsMapping()
        {
            for (int i = m_iconsMapping.Length; i-- > 0;)
            {
                m_iconsMapping[i] = i;
            }
        }

        private void CreateIcons(Slots.Common.API.Model.Machine.StartGameResponse config)
        {
            // Sizes every per-icon array by the paytable, so icon index i refers to paytable entry
            // i. Its id is kept to pick the sprite file, and offsets come from the optional
            // slot/icons.json. The renderers stay empty until LoadIcons.
            List<Slots.Common.API.Model.Machine.PaytableItem> itemsPaytable = config.payTable;
            m_icons = new SpriteRenderer[itemsPaytable.Count];
            m_iconsMapping = new int[itemsPaytable.Count];
            m_iconsTypes = new int[itemsPaytable.Count];
            IconsOffsets = new Vector2D[itemsPaytable.Count];

            m_videos = new VideoPlayer[itemsPaytable.Count];
            ResetIconsMapping();

            for (int i = 0; i < itemsPaytable.Count; i++)
            {
                m_icons[i] = new SpriteRenderer();
                Slots.Common.API.Model.Machine.PaytableItem item = itemsPaytable[i];
                m_iconsTypes[i] = item.id;
            }

            var offsetConfig = td.Load<Newtonsoft.Json.Linq.JObject>("slot/icons.json");
            if (offsetConfig != null)
                LoadIconsConfig(offsetConfig);
        }

        public SpriteRenderer GetIcon(int iconId, bool forciblyLoad = false)
        {
            // Returns null before CreateIcons has run or for an index past the end. forciblyLoad
            // loads every sprite sheet not yet loaded, not just this one.
            if (m_icons == null || iconId >= m_icons.Length)
                return null;
            var icon = m_icons[iconId];

            if (forciblyLoad && icon.SpriteFrameSheet == null)
                LoadIcons();
            return icon;
        }
        private void LoadIcons()
        {
            if (m_icons != null)
            {
                for (int i = 0; i < m_icons.Length; i++)
                {
                    var icon = m_icons[i];
                    if (icon.SpriteFrameSheet == null)
                    {
                        int id = m_iconsTypes[i];
                        // Sprite file names use the paytable id plus one, two digits wide; for
                        // example, id 4 gives slot/_i_05.spr.
                        icon.SpriteFrameSheet = td.Load<SpriteFrameSheet>(string.Format("slot/_i_{0:D2}.spr", id + 1));
                    }
                }
            }
        }

        public Vector2D GetIconOffset(int iconId)
        {
            return IconsOffsets[iconId];
        }

        public void ActivateLinesAction(bool active)
        {
            // Pauses or resumes stepping of the lines animation in Update.
            m_linesActionActive = active;
        }
        private bool m_showLineButtons = false;

        private Vector2D m_scale = Vector2D.One;

        private void InitLinesButtons(int linesCount)
        {
            // Buttons are wired only when they are shown and there are at most 40 lines. Otherwise
            // every line button, the extra left button and the side labels for this count are
            // hidden, and m_lineButtons stays null.
            if (m_showLineButtons && linesCount <= 40)
            {
                m_lineButtons = new Evtero.Scene.V1.Widgets.Button[linesCount];
                m_lineButtonLocks = new SceneObject[linesCount];

                var btn = m_scene.FindById<Evtero.Scene.V1.Widgets.Button>("linebtn1left.button");

                if (btn != null)
                {
                    // The extra left button also reports line index 0.
                    btn.Up += (b, t1, t2) =>
                       {
                           LineButtonPressed(0);
                       };
                    btn.StateChanged += LineButtonStateChanged;

                }
                for (var i = 0; i < linesCount; ++i)
                {
                    btn = m_scene.FindById<Evtero.Scene.V1.Widgets.Button>("linebtn" + (i + 1) + ".button");

                    // buttonIndex copies i so that each handler reports its own line.
                    int buttonIndex = i;

                    btn.Up += (b, t1, t2) =>
                    {
                        LineButtonPressed(buttonIndex);
                    };

                    btn.StateChanged += LineButtonStateChanged;
                    m_lineButtons[i] = btn;
                }
            }
            else
            {
                var btn = m_scene.FindById<Evtero.Scene.V1.Widgets.Button>("linebtn1left.button");

                if (btn != null)
                {
                    btn.Visible = btn.Active = false;
                }
                for (var i = 0; i < linesCount; ++i)
                {

                    GameComponent btnComponent = (GameComponent)m_scene.FindById<Evtero.Scene.V1.Widgets.Button>("linebtn" + (i + 1) + ".button");
                    btnComponent.Visible = btnComponent.Active = false;
                }

                var sceneObj = m_scene.FindById<Evtero.Scene.V2.SceneObject>(linesCount + "lines.left");
                if (sceneObj != null) sceneObj.Visible = false;
                sceneObj = m_scene.FindById<Evtero.Scene.V2.SceneObject>(linesCount + "lines.right");
                if (sceneObj != null) sceneObj.Visible = false;
            }
        }

        private void LineButtonStateChanged(Evtero.Scene.V1.Widgets.AbstractButton button, bool state)
        {
            // Keeps inactive lines pressed: a button at or past m_linesCount that is released is
            // put back down. A button not found in the array, such as the extra left one, is
            // treated as index 0.
            int buttonIndex = 0;

            for (var i = 0; i < m_lineButtons.Length; ++i)
            {
                if ((object)m_lineButtons[i] == (object)button)
                {
                    buttonIndex = i;
                    break;
                }
            }
            if (!state && buttonIndex >= m_linesCount)
                button.Down = true;
        }

        private Stream GetIconVideoStream(int icon)
        {
            // Video files are named by icon index plus one, two digits wide; for example, icon 0
            // uses slot/video_01.bik.
            return td.OpenStream(string.Format("slot/video_{0:D2}.bik", icon + 1));
        }
        private void LoadVideos()
        {
            // Creates a player for each icon that has a decodable video, and disposes the stream
            // when no decoder accepts it. A player whose decoder was dropped by Unload gets a
            // fresh one. After all players are set, presenting frame 0 is queued to the game
            // thread through the dispatcher.
            if (m_videos != null)
            {
                for (var i = 0; i < m_videos.Length; ++i)
                {
                    if (m_videos[i] == null)
                    {
                        Stream mediaStream = GetIconVideoStream(i);
                        if (mediaStream != null)
                        {
                            IVideoDecoder videoDecoder = m_game.MediaProviders.GetProvider<Evtero.Media.IVideoDecoderProvider>().GetVideoDecoder(mediaStream);
                            if (videoDecoder != null)
                            {
                                m_videos[i] = new VideoPlayer(m_game.Platform, m_game.FramePulse, videoDecoder);
                            }
                            else
                            {
                                mediaStream.Dispose();
                            }
                        }
                    }
                    else if (m_videos[i].VideoDescription == null)
                    {
                        Stream mediaStream = GetIconVideoStream(i);
                        IVideoDecoder videoDecoder = m_game.MediaProviders.GetProvider<Evtero.Media.IVideoDecoderProvider>().GetVideoDecoder(mediaStream);
                        m_videos[i].VideoDecoder = videoDecoder;
                    }
                }

                var typeName = this.GetType().FullName;
                var debugName = "Slot.LoadVideos()";
                Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. Entering SynchronizationContext.Send(), going to UI thread. Current thread ID = {2}",
                 typeName, debugName, Environment.CurrentManagedThreadId));

                _dispatcher.ToGameThreadAsync(() =>
                {
                    Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Send() started. Current thread ID = {2}",
                        typeName, debugName, Environment.CurrentManagedThreadId));
                    foreach (var video in this.m_videos)
                        if (video != null)
                        {
                            video.PresentFrame(0);
                        }
                    Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. SynchronizationContext.Send() finished. Current thread ID = {2}",
                        typeName, debugName, Environment.CurrentManagedThreadId));
                });
                Log.Debug(string.Format("Lock debug: type = {0}. Method name = {1}. Exited SynchronizationContext.Send(). Current thread ID = {2}",
                    typeName, debugName, Environment.CurrentManagedThreadId));
            }
        }

        private long m_swipeTouchId = -1L;
        private void OnSlotTouch(AbstractTouchEvent e)
        {
            // A touch records its touch time. A later move from the same touch spins once, if
            // controls are enabled and the squared distance exceeds a quarter of the first reel's
            // squared threshold, which is half the threshold distance. Example: a threshold of 40
            // gives 1600 × 0.25 = 400, so a move longer than 20 units spins. The id is reset to -1
            // so the swipe fires only once.
            bool isTouchState = e.GetType() == typeof(TouchEvent);
            if (isTouchState)
            {
                m_swipeTouchId = e.Touch.Time;
            }
            else
            {
                bool isMoveState = e.GetType() == typeof(MoveEvent);

                if (isMoveState && m_controlsEnabled && m_swipeTouchId == e.Touch.Time)
                {
                    var moveEvent = e as MoveEvent;
                    var distanceOnScreen = Vector2D.DistanceSquared(new Vector2D(e.Touch.Location.X, e.Touch.Location.Y), new Vector2D(moveEvent.MoveTouch.Location.X, moveEvent.MoveTouch.Location.Y));
                    var reel = m_reelsSceneObjects.First();
                    if (distanceOnScreen > reel.ThresholdSquared * 0.25f)
                    {
                        m_swipeTouchId = -1;
                        SwipeSpin();

                    }
                }
            }
        }

        public IEnumerable<int> GetAnicipationIcons()
        {


            // Returns the icons that have anticipation items, or null after Dispose.
            if (m_anticipationMap == null)
            {
                return null;
            }
            return m_anticipationMap.Keys;
        }

        public static string GetAnicipationSound(int icon, int reelIndex)
        {
            // Sound key built from the icon and the reel; for example, icon 7 on reel 3 gives
            // anticipationSound_7_3.
            return "anticipationSound_" + icon + "_" + reelIndex;
        }

        public virtual string GetAnticipationSound(int reelIndex)
        {
            // Among anticipating items whose icon is displayed on the reel, the last one
            // enumerated sets the key; returns null when none match.
            string retSound = null;
            foreach (var iter in m_anticipationMap)
            {
                if (iter.Value.IsAnticipation)
                {
                    string sound = ReelsSceneObjects[reelIndex].DisplayedIcons.Contains(iter.Key) ? GetAnicipationSound(iter.Key, reelIndex) : null;
                    if (sound != null)
                    {
                        retSound = sound;
                    }
                }
            }
            return retSound;
        }

        protected virtual void UpdateAnticipationReel(int reelIndex)
        {
            // Lets every anticipation item react to the icons the reel is currently showing.
            foreach (var iter in m_anticipationMap)
            {
                iter.Value.Play(reelIndex, ReelsSceneObjects[reelIndex], 1);
            }
        }

        public virtual void ResumeFromMiniGame()
        {
            // Replays anticipation for every reel when coming back from a mini game.
            for (var i = 0; i < ReelsCount; i++)
            {
                UpdateAnticipationReel(i);
            }
        }

        public void StopReelVideos()
        {
        }

        public bool IsSpinStopFeatureEnabled()
        {
            // This and the next two checks delegate to the reels engine and require CreateReels to
            // have run.
            return m_reelEngine.IsSpinStopFeatureEnabled();
        }

        public bool CanStop()
        {
            return m_reelEngine.CanStop();
        }

        public bool NeedStop()
        {
            return m_reelEngine.NeedStop();
        }

        public void DestroyExpandingWild()
        {
            // Removes only the expanding-wild animation, without clearing lines.
            if (m_expandingWild != null)
            {
                m_expandingWild.DestroyWildAnimation();
            }
        }
    }
}
