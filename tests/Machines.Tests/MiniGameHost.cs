using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Fsm;
using Evtero.Graphics;
using Evtero.Rules;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Threading;
using MinigameEngine.Infrastructure.Executor.Extensions;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using StandIns;

// The games share the engine's default reader managers and the machines' static configs (reels engine config,
// lines), as the device runs one game at a time: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Machines.Tests
{
    /// <summary>
    /// What the slot hands a mini game, on the engine's null platform: the game, its loop (the
    /// test thread runs it), the stand-in game server with a bonus opened by a spin, and the
    /// mini game's package (its config and blank placeholder scenes that hold only the nodes the
    /// game looks up: a scene file names one node a line, "button ID", "node ID", "text ID", "render ID" (a render states node), "progress ID" (a progress bar) or "control ID",
    /// then the states its state machine goes to, or a node's size as WIDTHxHEIGHT).
    /// </summary>
    public sealed class MiniGameHost : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("minigame").FullName;
        private readonly NullPlatform _platform;
        private readonly ThreadSyncContext _loop;
        private readonly XLog.TargetConfig _errors;
        private readonly Evtero.Dev.ILogHandler _engineLog = Evtero.Dev.Log.Handler;

        static MiniGameHost()
        {
            // The device's native libraries as the platform binds them at its start (the XML reader's among them).
            Evtero.Internal.NativeBindings.NativeInitializer.Initialize();
            ContentTypeReaderManager.DefaultManager.AddReader<AbstractNode>(new PlaceholderSceneReader());
            ContentTypeReaderManager.DefaultManager.AddReader<Evtero.Scene.V2.SceneObject>(new PlaceholderSceneV2Reader());
        }

        public MiniGameHost()
        {
            CheckedHosts.Made?.Add(this);
            _platform = new NullPlatform(new NullPlatformOptions { CurrentDirectory = _folder });
            _loop = (ThreadSyncContext)SynchronizationContext.Current;
            Game = new HostedGame(_platform);
            // The running game, as the program sets it as it starts (the lobby's inner popups stand on it).
            ZALVETIA.Common.Model.Utils.Static.Game = Game;
            // The loop turns its frames as fast as it can, not sixty a second as the device's view: each advances the game's time
            // by the view's fixed step (a sixtieth of a second), the engine's fixed time step.
            Game.IsFixedTimeStep = true;
            SynchronizationContext.SetSynchronizationContext(null);
            // What the code logs at error level, as the program's log targets take it.
            _errors = new XLog.TargetConfig(XLog.LogLevel.Error, new ErrorsTarget(LoggedErrors));
            XLog.LogManager.Default.Config.Configure(configs => configs.Add(_errors));
            Evtero.Dev.Log.Handler = new EngineErrorsHandler(LoggedErrors, LoggedWarnings, _engineLog);
        }

        public SlotsGame Game { get; }

        /// <summary>The errors (and worse) that the code logged while the host ran, one formatted entry each.</summary>
        public List<string> LoggedErrors { get; } = new List<string>();

        /// <summary>The warnings that the engine logged while the host ran (its message, formatted).</summary>
        public List<string> LoggedWarnings { get; } = new List<string>();

        public GameServer Server { get; private set; }

        public IGameService GameService { get; private set; }

        public IRequestFacade Requests { get; } = new RequestFacade();

        /// <summary>How many of the requests made through Requests have been answered.</summary>
        public int Answered => ((RequestFacade)Requests).Answered;

        /// <summary>The machine's package: its files by their paths (and the shipped files given, as they are).</summary>
        public void WritePackage(int subGameId, IDictionary<string, string> files, IDictionary<string, byte[]> shipped = null) => WritePackage($"game{subGameId}", files, shipped);

        /// <summary>A package by its name ("game_common": the games' shared content).</summary>
        public void WritePackage(string name, IDictionary<string, string> files, IDictionary<string, byte[]> shipped = null)
        {
            using var zip = ZipFile.Open(Path.Combine(_folder, name + ".zip"), ZipArchiveMode.Create);
            foreach (var file in files)
            {
                using var writer = new StreamWriter(zip.CreateEntry(file.Key, CompressionLevel.NoCompression).Open());
                writer.Write(file.Value);
            }
            foreach (var file in shipped ?? new Dictionary<string, byte[]>())
            {
                using var stream = zip.CreateEntry(file.Key, CompressionLevel.NoCompression).Open();
                stream.Write(file.Value);
            }
        }

        /// <summary>
        /// The files under a folder of a package that the app ships, by their paths: stubs/PlaceholderArt's tool makes the packages
        /// of its list (machines.txt) as 012's build makes base.apk's assets.
        /// </summary>
        public static Dictionary<string, byte[]> Shipped(string package, string folder)
        {
            var output = Directory.CreateTempSubdirectory("shipped").FullName;
            try
            {
                Assert.Equal(0, PlaceholderArt.Program.Main(new[] { Path.Combine(AppContext.BaseDirectory, "machines.txt"), output }));
                using var zip = ZipFile.OpenRead(Path.Combine(output, package + ".zip"));
                return zip.Entries.Where(entry => entry.FullName.StartsWith(folder)).ToDictionary(entry => entry.FullName, entry =>
                {
                    using var stream = entry.Open();
                    var bytes = new MemoryStream();
                    stream.CopyTo(bytes);
                    return bytes.ToArray();
                });
            }
            finally
            {
                Directory.Delete(output, true);
            }
        }

        /// <summary>Starts the game server and wins the machine's bonus with a spin.</summary>
        public async Task OpenBonusAsync(int subGameId, int picks)
        {
            Server = await GameServer.StartAsync(0, subGameId);
            Server.Configuration(subGameId).BonusPicks = picks;
            GameService = new GameService(Server.Url, () => new HttpClient());
            var start = await GameService.StartGameAsync(subGameId);
            var bet = start.gameFeatures.First(f => f.type == "Bet");
            await GameService.SpinAsync<SpinResult>(subGameId, bet.id, (long)bet.value, 1, null, ApiRequest.Cheat.Bonus);
        }

        /// <summary>
        /// Runs the game loop until done as the device's view does: what other threads hand to the game thread, then a
        /// frame (the game's time stepped, its update).
        /// </summary>
        public void RunUntil(Func<bool> done, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out waiting until " + what);
                _loop.Process();
                OnGameThread(Game.RunOneFrame);
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Starts the work on the game thread, as the program's host starts making a machine or a mini game, and runs the
        /// loop until it has ended (what it awaits goes on in the loop).
        /// </summary>
        public void Load(Func<Task> load, string what)
        {
            Task loading = null;
            OnGameThread(() => loading = load());
            // (Its end is seen as soon as the loop's turn that ended it is over, before the next frame or turn, as what the test
            // watches from the machine's first frame is set then: a start's recovery that the end left queued goes on after it.)
            var deadline = DateTime.UtcNow.AddSeconds(60);
            for (_loop.Process(); !loading.IsCompleted; _loop.Process())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out waiting until " + what);
                OnGameThread(Game.RunOneFrame);
                System.Threading.Thread.Sleep(1);
            }
            loading.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs the action as the device's game thread runs frames and touches: with the loop as the
        /// thread's context, so what it awaits goes on in the loop.
        /// </summary>
        public void OnGameThread(Action action)
        {
            // (The test's thread runs the loop and is the game's thread: after an await it goes on on another.)
            _loop.AssignThread();
            SynchronizationContext.SetSynchronizationContext(_loop);
            if (!Game.CheckAccess())
                ((AbstractThreadEnvironment)Game.GameThreadEnvironment).AssignThread();
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
            }
        }

        /// <summary>
        /// What the program's dispatcher (`GameThreadDispatcher`) does with the game's work: at once on the game thread, else in
        /// the game thread's loop.
        /// </summary>
        public static Task ToGameThreadAsync(Game game, Action action)
        {
            if (!game.CheckAccess())
            {
                return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, game.Platform.GameThreadEnvironment.TaskScheduler);
            }
            action();
            return Task.CompletedTask;
        }

        /// <summary>Clicks the button once the round has enabled it.</summary>
        public void Click(Func<ContainerNode> scene, string id)
        {
            ButtonNode button = null;
            RunUntil(() => (button = scene()?.FindByUniqueId(id, '.') as ButtonNode) != null && !button.Disabled, id + " can be clicked");
            OnGameThread(button.DoClick);
        }

        public void Dispose()
        {
            XLog.LogManager.Default.Config.Configure(configs => configs.Remove(_errors));
            Evtero.Dev.Log.Handler = _engineLog;
            Server?.DisposeAsync().AsTask().Wait();
            // (on the game thread, where the started game's children let go of what they hold)
            OnGameThread(Game.Dispose);
            _platform.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>A log target that keeps the entries it is handed.</summary>
        private sealed class ErrorsTarget(List<string> errors) : XLog.Target
        {
            protected override void Write(string line)
            {
                lock (errors)
                {
                    errors.Add(line);
                }
            }
        }

        /// <summary>The engine's log handler that keeps its errors (message and arguments) and warnings and hands every entry on.</summary>
        private sealed class EngineErrorsHandler(List<string> errors, List<string> warnings, Evtero.Dev.ILogHandler next) : Evtero.Dev.ILogHandler
        {
            public void Log(Evtero.Dev.LogLevel logLevel, string message, object[] args)
            {
                if (logLevel == Evtero.Dev.LogLevel.Error)
                {
                    lock (errors)
                    {
                        errors.Add(string.Join("\n", args?.Prepend(message) ?? new object[] { message }));
                    }
                }
                else if (logLevel == Evtero.Dev.LogLevel.Warning)
                {
                    lock (warnings)
                    {
                        warnings.Add(string.Format(message, args ?? []));
                    }
                }
                next?.Log(logLevel, message, args);
            }
        }

        /// <summary>
        /// The app's game on the host's view, which shows nothing: its frames update it and set the device up to draw, and draw
        /// none of its children (the art is blank placeholders, and the older video slots' reels and lines draw sprites that
        /// none stands for).
        /// </summary>
        private sealed class HostedGame : SlotsGame
        {
            public HostedGame(NullPlatform platform) : base(platform)
            {
            }

            protected override void OnRenderFrame(RenderContext renderContext)
            {
            }
        }

        /// <summary>The host's request facade: a failed call is tried again.</summary>
        private sealed class RequestFacade : IRequestFacade
        {
            public int Answered;

            public async Task<T> CallAndRepeatWhileFails<T>(Func<Task<T>> call, CancellationToken token = default)
            {
                for (var attempt = 1; ; attempt++)
                {
                    try
                    {
                        var answer = await call();
                        Interlocked.Increment(ref Answered);
                        return answer;
                    }
                    catch (HttpRequestException) when (attempt < 3 && !token.IsCancellationRequested)
                    {
                    }
                }
            }

            public Task<T> SafeCall<T>(Func<Task<T>> call, CancellationToken token = default) => call();
        }

        /// <summary>Builds a placeholder scene: a container holding the nodes its file names.</summary>
        private sealed class PlaceholderSceneReader : IContentTypeReader<AbstractNode>
        {
            public object ReadObject(TypeReaderContext context, object instance) => ReadType(context, instance);

            public AbstractNode ReadType(TypeReaderContext context, object instance)
            {
                // A fresh scene for each load, as the engine's scene readers give (each flying icon its own).
                context.ResourceInfo.DisableCaching();
                var game = context.Support.Game;
                var lines = new StreamReader(context.Stream).ReadToEnd().Split('\n').Select(l => l.Trim().Split(' ')).Where(l => l.Length >= 2).ToList();
                // "control root STATES...": the scene's root itself goes to those states.
                var root = lines.Any(l => l[0] == "control" && l[1] == "root") ? new ControlNode(game) : new ContainerNode(game);
                root.Id = "root";
                var parents = new Dictionary<string, ContainerNode>();
                foreach (var words in lines)
                {
                    // "... @PARENT": the node goes into the node of that id named before it, not into the root.
                    var parent = words[^1].StartsWith('@') ? parents[words[^1].Substring(1)] : root;
                    var line = parent == root ? words : words[..^1];
                    AbstractNode node = line[1] == root.Id ? root : line[0] == "button" ? new ButtonNode(game) : line[0] == "control" ? new ControlNode(game)
                        : line[0] == "text" ? new BitmapTextNode(game, null) : line[0] == "mtext" ? new MultilineBitmapTextNode(game, null) : line[0] == "render" ? new RenderStatesNode(game) : line[0] == "progress" ? new ProgressBarNode(game)
                        : line[0] == "video" ? new VideoSpriteNode(game, null)
                        : line[0] == "sound" ? new SoundPlayerNode(game, PlaceholderSceneV2Reader.SilentSoundPlayer(game), Evtero.Scene.ComponentLifeMode.Default)
                        : new ContainerNode(game);
                    node.Id = line[1];
                    // "node ID WIDTHxHEIGHT" (or "control ID WIDTHxHEIGHT STATES..."): a holder that the code lays its
                    // content out in.
                    var sized = line.Length > 2 && System.Text.RegularExpressions.Regex.IsMatch(line[2], @"^\d+x\d+$");
                    if (sized)
                    {
                        var size = line[2].Split('x').Select(int.Parse).ToArray();
                        node.BoundingRect = new Rectangle(0, 0, size[0], size[1]);
                    }
                    if (node is ControlNode control && line.Length > 2 || node is ControlNode && !(node is ButtonNode))
                    {
                        // It rests in "idle" and goes to each named state on its event; from one named "NAME^" (an animation that
                        // the scene's leaves, so that its event plays it again) back to "idle" once it has played.
                        var states = new ExclusiveState();
                        var all = line.Skip(sized ? 3 : 2).Where(id => !id.StartsWith('~')).Prepend("idle").Select(id => new ExclusiveState(states) { Id = id.TrimEnd('^'), EnterAction = new EmptyIntervalAction(100) }).ToList();
                        var fsm = states;
                        foreach (var played in all.Where(state => line.Contains(state.Id + "^")))
                        {
                            played.EnterActionDone += () => fsm.SendEvent(new Evtero.Events.ParamEvent<string>("idle"));
                        }
                        foreach (var from in all)
                        {
                            foreach (var to in all)
                            {
                                new RuleTransition(to, from) { Rule = new ParameterRule<string>(to.Id) };
                            }
                        }
                        ((ControlNode)node).StateMachine = states;
                        states.Start();
                        // "~NAME": an action of that name (a tenth of a second) that the code looks up.
                        foreach (var action in line.Skip(2).Where(id => id.StartsWith('~')))
                        {
                            ((ControlNode)node).Actions.Add(action.Substring(1), new EmptyIntervalAction(100));
                        }
                    }
                    if (node != root)
                    {
                        parent.AddChild(node);
                        if (node is ContainerNode container)
                        {
                            parents[node.Id] = container;
                        }
                    }
                }
                return root;
            }
        }
    }

    /// <summary>
    /// A test class whose tests end with nothing that the code caught and logged on the hosts they made (as the MAAS rows
    /// do): checked as xunit disposes the class, after the test's play (one test at a time).
    /// </summary>
    public abstract class CheckedHosts : IDisposable
    {
        internal static List<MiniGameHost> Made;

        private readonly List<MiniGameHost> _hosts = Made = new List<MiniGameHost>();

        public void Dispose()
        {
            Made = null;
            foreach (var host in _hosts)
                Assert.True(host.LoggedErrors.Count == 0, "logged: " + string.Join("\n", host.LoggedErrors));
        }
    }
}
