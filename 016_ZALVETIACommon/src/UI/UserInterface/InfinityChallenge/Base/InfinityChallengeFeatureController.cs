using System;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Components;
using Slots.Common;
using Slots.Common.Scene.Components;
using XLog;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Map;
using ZALVETIA.Common.UserInterface.Challenges;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base
{
    /// <summary>
    /// The board game's feature as its indicators open it (OpenInfinityChallengeFeatureEvent): the
    /// running board game's map, made by the resolver's factory, over what the game shows; the
    /// board being played (of the first location not completed) in its board panel with its wheel,
    /// when the map's board is clicked or the event asks for the active board. The panel's map
    /// button takes the player back to the map, its close and the map's close button close the
    /// feature. Game is the board game's state as the server's games and progress give it; with
    /// none, or no board game on, the feature stays closed.
    /// </summary>
    public class InfinityChallengeFeatureController : IListener<OpenInfinityChallengeFeatureEvent>, IDisposable
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(InfinityChallengeFeatureController));

        private readonly IEventAggregator _eventAggregator;
        private readonly BoardGameUiControlFactoryResolver _resolver;
        private readonly IComponentManager _componentManager;

        public InfinityChallengeFeatureController(IEventAggregator eventAggregator, BoardGameUiControlFactoryResolver resolver,
            IComponentManager componentManager)
        {
            _eventAggregator = eventAggregator;
            _resolver = resolver;
            _componentManager = componentManager;
            _eventAggregator.AddListener(this);
        }

        /// <summary>The running board game (InfinityChallengeGame of the server's DTOs).</summary>
        public InfinityChallengeGame Game { get; set; }

        /// <summary>The open map; null while the feature is closed.</summary>
        public IInfinityChallengeMapScreen Map { get; private set; }

        /// <summary>The open board's panel; null while no board is open.</summary>
        public IInfinityChallengeBoardPanelScreen BoardPanel { get; private set; }

        public void Handle(OpenInfinityChallengeFeatureEvent message)
        {
            _ = OpenAsync(message.OpenActiveBoard);
        }

        private async Task OpenAsync(bool openActiveBoard)
        {
            IBoardChallengeGameUiControlFactory factory = _resolver.InfinityUiControlFactory;
            if (factory == null || Game == null)
            {
                Log.Warn("No board game is running: its feature stays closed.");
                return;
            }
            try
            {
                if (Map == null)
                {
                    factory.SetRemoteAssetsId(Game.AssetsId);
                    IInfinityChallengeMapScreen map = await factory.InfinityChallengeMapScreenAsync();
                    if (map != null)
                    {
                        await map.InitializeAsync(Game.RemainingTime ?? DateTime.UtcNow, Game.Locations);
                        map.CloseButtonClicked += Close;
                        map.OnBoardClicked += () => _ = OpenAsync(true);
                        _componentManager.Add((GameComponent)map, new ComponentOption());
                        map.PlayMusic();
                        Map = map;
                    }
                }
                if (openActiveBoard)
                {
                    await OpenBoardAsync(factory);
                }
            }
            catch (Exception e)
            {
                Log.Error($"The board game's feature failed to open: {e}");
            }
        }

        /// <summary>
        /// The board being played in the four elements' board panel (a board game without one
        /// opens no board), until the panel closes.
        /// </summary>
        private async Task OpenBoardAsync(IBoardChallengeGameUiControlFactory factory)
        {
            var location = Game.Locations.FirstOrDefault(l => l.Status != InfinityChallengeStatus.Completed) ?? Game.Locations.LastOrDefault();
            var board = location?.Boards.FirstOrDefault(b => b.Progress?.Status == InfinityChallengeStatus.InProgress);
            if (BoardPanel != null || board == null || !(factory is IInfinityChallengeUiControlFactory infinityFactory))
            {
                return;
            }
            IInfinityChallengeBoardUiControl boardControl = await infinityFactory.InfinityChallengeBoardScreenAsync(board.BoardType);
            if (boardControl == null)
            {
                return;
            }
            var wheel = await infinityFactory.InfinityChallengeWheelItemAsync(board.SegmentCount);
            IInfinityChallengeBoardPanelScreen panel = await infinityFactory.InfinityChallengeBoardPanelScreenAsync();
            panel.InitializeHolders(boardControl.RootNode, wheel.RootNode);
            await panel.InitializeAsync(new InfinityChallengeBoardPanelScreenParams
            {
                SkipCardsInfo = location.SkipCardsInfo,
                BoardType = board.BoardType,
                IsLastBoard = board == location.Boards.Last(),
                BoardReward = board.Reward,
                GrandReward = Game.TotalReward,
                Round = Game.Round,
                RemainingTime = Game.RemainingTime ?? DateTime.UtcNow
            });
            panel.MapButtonClicked += () => panel.Close(new InfinityChallengeBoardCloseParams { BoardType = board.BoardType });
            panel.CloseButtonClicked += () => panel.Close(new InfinityChallengeBoardCloseParams { CloseFeature = true, BoardType = board.BoardType });
            var closed = new TaskCompletionSource<InfinityChallengeBoardCloseParams>();
            panel.OnClosed += result => closed.TrySetResult(result);

            BoardPanel = panel;
            Map?.StopMusic();
            _componentManager.Add(panel.Content, new ComponentOption());
            boardControl.PlayMusic();
            panel.Open();
            InfinityChallengeBoardCloseParams closeParams = await closed.Task;

            boardControl.StopMusic();
            _componentManager.Remove(panel.Content);
            panel.Dispose();
            BoardPanel = null;
            if (closeParams?.CloseFeature == true)
            {
                Close();
            }
            else
            {
                Map?.PlayMusic();
            }
        }

        /// <summary>Closes the feature: the board's panel, then the map.</summary>
        public void Close()
        {
            BoardPanel?.Close(new InfinityChallengeBoardCloseParams { CloseFeature = true });
            IInfinityChallengeMapScreen map = Map;
            if (map == null)
            {
                return;
            }
            Map = null;
            map.StopMusic();
            _componentManager.Remove((GameComponent)map);
            ((IDisposable)map).Dispose();
        }

        public void Dispose()
        {
            _eventAggregator.RemoveListener(this);
            Close();
        }
    }
}
