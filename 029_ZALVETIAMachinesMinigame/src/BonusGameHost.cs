using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using Slots.Common;
using Evtero.Content;
using Slots.Common.Machines;
using ZALVETIA.Machines.Content;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Minigame
{
    /// <summary>
    /// The host's side of a machine's bonus game: as a machine asks for its bonus (SlotEvents.OnBonus, with the
    /// machine's id in its start parameters), makes the machine's mini game (MiniGame{id}, registered as its own type
    /// by MiniGamesModule), asks the server for the bonus, puts the game's scene on the game (a game that leaves the
    /// screen as it is: in the slot's game) and plays it until it asks to close. Its win goes to the slot's balance
    /// (UpdateUserBalance), less what the slot paid of it while it played (162's popups), then the machine's awaiter is released
    /// and the slot goes on. A machine whose mini game no file holds goes on at once. The older video slots ask
    /// through their plug-in's StartBonusGameRequest (Attach) and hear MinigameFinished.
    /// </summary>
    public class BonusGameHost : IListener<SlotEvents.OnBonus>, IListener<SlotEvents.UpdateUserBalance>, IDisposable
    {
        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(nameof(BonusGameHost), null);

        private readonly ILifetimeScope _scope;
        private readonly SlotsGame _game;
        private readonly IRequestFacade _requestFacade;
        private readonly IEventAggregator _eventAggregator;

        public BonusGameHost(ILifetimeScope scope, SlotsGame game, IRequestFacade requestFacade, IEventAggregator eventAggregator)
        {
            _scope = scope;
            _game = game;
            _requestFacade = requestFacade;
            _eventAggregator = eventAggregator;
            _eventAggregator.AddListener(this);
        }

        /// <summary>The mini game being played; null between bonuses.</summary>
        public IBonusGamePlugin MiniGame { get; private set; }

        /// <summary>What the slot paid while the game played (162's popups, its wheels' jackpots), which the game's win holds.</summary>
        private long _paidInGame;

        public void Handle(SlotEvents.UpdateUserBalance message) => _paidInGame += MiniGame != null ? message.Count : 0;

        /// <summary>The game's win to the slot's balance, less what the slot paid of it while the game played.</summary>
        private void Pay(double win)
        {
            var rest = (long)win - _paidInGame;
            _eventAggregator.SendMessage(new SlotEvents.UpdateUserBalance(rest));
            _paidInGame = 0;
        }

        public async void Handle(SlotEvents.OnBonus message)
        {
            try
            {
                // (An older video slot tells its bonus with bare start parameters, no machine's id, then asks for it: Attach.)
                if (message.StartParams.SubGameId != 0)
                    await OpenAsync(message.StartParams.SubGameId, message.StartParams, over: message.StartParams.ClearScreen ? null : message.GameScene as Evtero.Scene.V2.SceneObject);
            }
            finally
            {
                message.Awaiter.Release();
            }
        }

        /// <summary>
        /// An older video slot asks its host for its bonus with StartBonusGameRequest: its mini game plays as a
        /// machine's bonus does, then the slot hears MinigameFinished and goes on.
        /// </summary>
        public void Attach(ISlotPlugin slot)
        {
            // (A slot closed while its game plays, by the lobby's button or the device's back, takes the game away with it, unfinished:
            // the server keeps the bonus, which the slot opened again restores.)
            var closed = false;
            if (slot is VideoSlot.VideoSlot.VideoSlotPlugin plugin)
                plugin.Disposing += () =>
                {
                    closed = true;
                    _closeOlder?.Invoke();
                };
            slot.StartBonusGameRequest += async (s, e) =>
            {
                await OpenAsync(slot.SubGameId, e.StartParams, older: true);
                if (!closed)
                    slot.MinigameFinished();
            };
        }

        /// <summary>Takes the older game being played away, as it asks to close.</summary>
        private Action _closeOlder;

        /// <summary>Makes the machine's mini game (the older ones on the games' common package) and plays it.</summary>
        private async Task OpenAsync(int subGameId, MinigameStartParams startParams, bool older = false, Evtero.Scene.V2.SceneObject over = null)
        {
            _paidInGame = 0;
            try
            {
                var type = MiniGameType(subGameId, older);
                if (type == null)
                {
                    Log.Error("No mini game for machine " + subGameId);
                    return;
                }
                // (A game that goes into the slot's game, an older scene object (a V3 slot's too: 179's), is made as a V2 game, its
                // scene an older scene object over its rounds.)
                if (over != null)
                    startParams.SceneVersion = ContentSystem.Scenes.SceneVersion.V2;
                // (A game that takes its machine's id, as 184's and 156's, is handed the machine's.)
                MiniGame = (IBonusGamePlugin)_scope.Resolve(type, new TypedParameter(typeof(MinigameStartParams), startParams),
                    new NamedParameter("subGameId", subGameId), new NamedParameter("miniGameId", subGameId),
                    new ResolvedParameter((p, c) => p.ParameterType == typeof(IContentManager), (p, c) => CompositeContentManager.Build(_game, "game_common")));
                await PlayAsync((dynamic)MiniGame, over);
            }
            catch (Exception e)
            {
                Log.Error("The bonus game failed", e);
            }
            finally
            {
                MiniGame = null;
            }
        }

        /// <summary>
        /// Loads the game on the server's bonus, shows and starts it, and takes it away once it asks to close. (A game that leaves
        /// the screen as it is plays in the slot's game, put there before it initializes: 162 and 179 look for their holder in it.)
        /// </summary>
        private async Task PlayAsync<TResponse>(MiniGamePluginV3<TResponse> miniGame, Evtero.Scene.V2.SceneObject over) where TResponse : Slots.Common.API.Model.Machine.BonusLevelResponse
        {
            var closed = new TaskCompletionSource<bool>();
            miniGame.CloseRequest += (s, e) => closed.TrySetResult(true);
            miniGame.PointsChanged += (s, e) => Pay(e.Count);
            try
            {
                // (Its set-up before it loads: 153's wheels, which its start's answer fills, 125's and 166's counting.)
                miniGame.CreateLoadingScreen();
                await miniGame.CreateAsync(CancellationToken.None, _requestFacade, _eventAggregator);
                var inSlot = over != null ? miniGame.Scene as Evtero.Scene.V2.SceneObject : null;
                if (inSlot != null)
                    over.AddChild(inSlot);
                miniGame.Initialize();
                if (inSlot == null)
                    _game.AddChild(miniGame.Scene);
                miniGame.Start();
                await closed.Task;
                miniGame.Stop();
                if (inSlot != null)
                    over.RemoveChild(inSlot);
                else
                    _game.RemoveChild(miniGame.Scene);
                miniGame.Deinitialize();
            }
            finally
            {
                miniGame.Dispose();
            }
        }

        /// <summary>The older plug-ins (V1, V2): their loading screen on the game while they load, then played as the V3 games.</summary>
        private async Task PlayAsync(MiniGamePlugin miniGame, Evtero.Scene.V2.SceneObject over)
        {
            var closed = new TaskCompletionSource<bool>();
            miniGame.CloseRequest += (s, e) => closed.TrySetResult(true);
            miniGame.PointsChanged += (s, e) => Pay(e.Count);
            _closeOlder = () => closed.TrySetResult(true);
            try
            {
                miniGame.CreateLoadingScreen();
                _game.AddChild(miniGame.LoadingScene);
                try
                {
                    await miniGame.CreateAsync(null, default, null, CancellationToken.None, _requestFacade, null, _eventAggregator);
                }
                finally
                {
                    _game.RemoveChild(miniGame.LoadingScene);
                    miniGame.DestroyLoadingScreen();
                }
                _game.AddChild(miniGame.Scene);
                miniGame.Start();
                await closed.Task;
                miniGame.Stop();
                _game.RemoveChild(miniGame.Scene);
                miniGame.Deinitialize();
            }
            finally
            {
                _closeOlder = null;
                miniGame.Destroy();
            }
        }

        /// <summary>
        /// The mini game registered for the machine (MiniGame{id}, or its name after the number, as 56's MiniGame56Hockey, found as the
        /// lobby finds its VideoSlot56Hockey; else the one plug-in in the machine's own folder, as 30's MiniGame30.MiniGame.MiniGameWaikikiTiki
        /// and 222's Minigame222.WheelMiniGame222); null where none is. Where a machine's id names two (14: the older video slot's V1 game
        /// and the V3 one), an older video slot plays the older plug-in.
        /// </summary>
        private Type MiniGameType(int subGameId, bool older)
        {
            var name = "MiniGame" + subGameId;
            var types = _scope.ComponentRegistry.Registrations.SelectMany(r => r.Services).OfType<TypedService>()
                .Select(s => s.ServiceType).Where(typeof(IBonusGamePlugin).IsAssignableFrom).ToList();
            var inFolder = types.Where(t => MiniGamesModule.InMachineFolder(t, name)).ToList();
            return types.Where(t => System.Text.RegularExpressions.Regex.IsMatch(t.Name, $"^{name}[A-Za-z]*$"))
                .OrderBy(t => typeof(MiniGamePlugin).IsAssignableFrom(t) == older ? 0 : 1).FirstOrDefault() ?? (inFolder.Count == 1 ? inFolder[0] : null);
        }

        public void Dispose()
        {
            _eventAggregator.RemoveListener(this);
        }
    }
}
