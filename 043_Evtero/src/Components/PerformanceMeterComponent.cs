/*
 * Keeps per-metric text as glyph lines for runtime metrics; each Metrics value indexes a title
 * string, a data GlyphLineProvider and a RenderGlyphLineProvider, and DisplayMask holds one bit
 * per metric value. Initialization loads the font named by FontName, takes a reference on it and
 * builds all per-metric lines, writing the graphics and audio API texts once. Each Update hands
 * the frame's elapsed ticks to a Sampler and, when it reports a finished interval, rewrites the
 * Fps, Gpu, Screen and Format texts. Deinitialization releases the font reference that Init took.
 */
using System;
using System.Threading.Tasks;
using Evtero.Audio;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Platform;
using Evtero.Renderers;
using Evtero.Threading;
using Evtero.Utils;
using RenderingApi = Evtero.Graphics.RenderingApi;

namespace Evtero.Components
{
    /// <summary>
    /// Values serve as indices into MetricsTitle and the three glyph arrays and as bit positions in
    /// DisplayMask, so their order must match CreateMetricNames; Count equals 30, the number of
    /// entries before it, and names no metric.
    /// </summary>
    public enum Metrics
    {
        Fps,
        Batches,
        GraphicsApi,
        AudioApi,
        Gpu,
        Capabilities,
        MaxTextureSize,
        MaxTextureUnits,
        Screen,
        Format,
        TotalFrames,
        TotalSeconds,
        AverageFps,
        UpdateTime,
        RenderTime,
        Overdraw,
        VerticesCount,
        ThreadsCount,
        TextureMemory,
        BinkMemory,
        AudioBufferMemory,
        FreeTypeMemory,
        UpdatedNode,
        SpriteNode,
        TextNode,
        MaskNode,
        RenderTargetNode,
        Particles,
        UsedVoices,
        ManagedVoices,
        Count
    }

    public class PerformanceMeterComponent : GameComponent
    {
        /// <summary>
        /// Multiplying a byte count by this gives mebibytes, e.g. 2,097,152 × ToMb = 2.0.
        /// </summary>
        private const double ToMb = 1.0 / (1024.0 * 1024.0);
        private static readonly string[] MetricsTitle = CreateMetricNames();

        private readonly IContentManager _contentManager;
        private readonly Sampler _sampler;
        private readonly RenderGlyphLineRenderer _renderer;
        private AbstractGlyphMap _glyphMap;
        private BlendState _blendState;
        public uint DisplayMask;
        public Vector2D Position;
        public Vector2D Origin;
        public Matrix2D Transform;
        public Color Color;
        public string FontName;
        public int ServiceBatchesCount;
        /// <summary>
        /// These three arrays run parallel, one slot per title, and stay null unless Init runs.
        /// </summary>
        private readonly RenderGlyphLine[] _titleGlyphs = new RenderGlyphLine[MetricsTitle.Length];
        private readonly GlyphLineProvider[] _dataGlyphLines = new GlyphLineProvider[MetricsTitle.Length];
        private readonly RenderGlyphLineProvider[] _dataRenderGlyphLines = new RenderGlyphLineProvider[MetricsTitle.Length];

        public PerformanceMeterComponent(Game game, IContentManager contentManager, string fontName)
            : base(game)
        {
            _sampler = new Sampler(10000000);
            // Through the setter below, 1/5 s is stored as 2,000,000 ticks.
            MeasureIntervalInSeconds = 1 / 5f;
            FontName = fontName;
            _contentManager = contentManager;
            _renderer = new RenderGlyphLineRenderer();
            Color = Color.White;
            Transform = Matrix2D.Identity;
            DisplayMask = GetDisplayMask(Metrics.Fps);
        }

        /// <summary>
        /// Title i belongs to metric value i, and the length of 30 sizes every per-metric array.
        /// </summary>
        private static string[] CreateMetricNames()
        {
            return new[]
            {
                "Fps: ", "Batches: ", "GraphicsApi: ", "AudioApi: ", "Gpu: ", "Capabilities: ",
                "MaxTextureSize: ", "MaxTextureUnits: ", "Screen: ", "Format: ", "TotalFrames: ",
                "TotalSeconds: ", "AverageFps: ", "UpdateTime: ", "RenderTime: ", "Overdraw: ",
                "Vertices: ", "ThreadsCount: ", "TextureMemory: ", "BinkMemory: ", "AudioBufferMemory: ",
                "FreeTypeMemory: ", "UpdatedNode: ", "SpriteNode: ", "TextNode: ", "MaskNode: ", "RenderTargetNode: ",
                "Particles: ", "UsedVoices: ", "ManagedVoices: "
            };
        }

        /// <summary>
        /// Write-only; seconds become 100-ns ticks, truncated toward zero, e.g. 0.25 s gives
        /// 2,500,000.
        /// </summary>
        public float MeasureIntervalInSeconds
        {
            set { _sampler.MeasureIntervalInTicks = (long) (value * TimeSpan.TicksPerSecond); }
        }

        /// <summary>
        /// With a null or empty FontName nothing loads, _glyphMap stays null, Update writes no text
        /// and OnDeinitialize releases nothing.
        /// </summary>
        protected override void OnInitialize()
        {
            if (!string.IsNullOrEmpty(FontName))
            {
                AbstractGlyphMap glyphMap = _contentManager.Load<AbstractGlyphMap>(FontName);
                Init(glyphMap);
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!string.IsNullOrEmpty(FontName))
            {
                AbstractGlyphMap glyphMap = await _contentManager.LoadAsync<AbstractGlyphMap>(FontName);
                Init(glyphMap);
            }
        }

        /// <summary>
        /// The AddReference here is balanced by Release in OnDeinitialize, and every title and data
        /// line shares this one glyph map.
        /// </summary>
        private void Init(AbstractGlyphMap glyphMap)
        {
            glyphMap.AddReference();
            _glyphMap = glyphMap;
            _blendState = RenderSupport.BlendStatesManager.AlphaBlend;
            for (int i = 0; i < _titleGlyphs.Length; i++)
            {
                _titleGlyphs[i] = TextUtils.StringToRenderGlyphLine(MetricsTitle[i], _glyphMap);
                var dataGlyphLine = new GlyphLineProvider { GlyphMap = _glyphMap };
                _dataGlyphLines[i] = dataGlyphLine;
                _dataRenderGlyphLines[i] = new RenderGlyphLineProvider(dataGlyphLine);
            }
            // Update never rewrites the API texts, so they are set only here; the graphics text is
            // the API name, a space, then the device version.
            RenderingApi renderingApi = GraphicsDevice.Info.RenderingApi;
            string versionString = renderingApi.ToString() + " " + GraphicsDevice.Info.Version;
            _dataGlyphLines[(int) Metrics.GraphicsApi].Text = versionString;
            _dataGlyphLines[(int) Metrics.AudioApi].Text = Game.AudioDevice.Info.RenderingApi.ToString();
        }

        protected override void OnDeinitialize()
        {
            if (_glyphMap != null)
            {
                _glyphMap.Release();
            }
        }

        /// <summary>
        /// Being async void, this gives the caller no task; the work below runs once
        /// Game.NextFrameActionPass completes.
        /// </summary>
        public override async void Update(GameTime time)
        {
            await Game.NextFrameActionPass;
            // Sample comes first in the && so it still sees every frame's ticks when no font
            // loaded; texts are written only after Init has created the glyph lines.
            if (_sampler.Sample(time.ElapsedTime.Ticks) && _glyphMap != null)
            {
                // N1 gives one decimal with culture group separators, e.g. 59.96 becomes "60.0".
                _dataGlyphLines[(int) Metrics.Fps].Text = string.Format("{0:N1}", _sampler.SamplesPerInterval);
                _dataGlyphLines[(int) Metrics.Gpu].Text = GraphicsDevice.Info.GpuName;
                DisplayMode displayMode = Game.GameView.CurrentDisplayMode;
                _dataGlyphLines[(int) Metrics.Screen].Text =
                    string.Format("{0}x{1} {2}", displayMode.Width, displayMode.Height, displayMode.Orientation);
                FrameBufferFormat frameBufferFormat = Game.GameView.FrameBufferFormat;
                _dataGlyphLines[(int) Metrics.Format].Text =
                    string.Format("Depth {0} Stencil {1} Samples {2}",
                                  frameBufferFormat.Depth, frameBufferFormat.Stencil, frameBufferFormat.SamplesCount);
            }
        }

        /// <summary>
        /// Sets bit n for each metric value n; duplicates change nothing and an empty call gives 0,
        /// e.g. Fps (0) and Gpu (4) give 1 | 16 = 17.
        /// </summary>
        public static uint GetDisplayMask(params Metrics[] metrics)
        {
            uint displayFlags = 0;
            for (int i = 0; i < metrics.Length; i++)
            {
                displayFlags |= (uint) 1 << (int) metrics[i];
            }
            return displayFlags;
        }
    }
}
