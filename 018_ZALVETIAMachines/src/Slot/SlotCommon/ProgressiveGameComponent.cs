using System;
using System.Threading.Tasks;
using ContentSystem.Scenes;
using Evtero.Components;
using Slots.Common;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The progressive bonus a full progress bar opens: its pick game shown as a popup over the slot with the coins
    /// collected, each pick asked of the server (the scatter game's request) and its prize shown and told to the slot; the slot
    /// hears when the game ends.
    /// </summary>
    public class ProgressiveGameComponent : IDisposable
    {
        public const string SceneName = "progressive_bonus/sceneProgressiveBonus.object";

        protected readonly IResourceFactory _resourceFactory;
        protected readonly GameComponent _gameScene;
        protected readonly ScatterGameRequestAsync _miniGameRequestAsync;
        protected readonly int _prizesQuantity;
        protected readonly IEventAggregator _eventAggregator;

        protected ProgressiveGame _progressiveGame;
        protected double _coins;

        public ProgressiveGameComponent(IResourceFactory resourceFactory, GameComponent gameScene,
            ScatterGameRequestAsync miniGameRequestAsync, int prizesQuantity, IEventAggregator eventAggregator, SceneVersion version)
        {
            _resourceFactory = resourceFactory;
            _gameScene = gameScene;
            _miniGameRequestAsync = miniGameRequestAsync;
            _prizesQuantity = prizesQuantity;
            _eventAggregator = eventAggregator;
            SceneVersion = version;
        }

        public event Action OnGameEnded;

        public SceneVersion SceneVersion { get; }

        public bool IsPrepared { get; protected set; }

        public virtual void PrepareToShow()
        {
            IsPrepared = true;
        }

        public virtual void Start(double coins)
        {
            _coins = coins;
            Show();
        }

        protected virtual void Show()
        {
            _progressiveGame = new ProgressiveGame(_prizesQuantity);
            _progressiveGame.Create(_resourceFactory, SceneName, _coins, SceneVersion);
            _progressiveGame.OnEnded += OnEnded;
            _progressiveGame.OnSelection += OnSelection;

            var showCompletionSource = new TaskCompletionSource<bool>();
            _progressiveGame.OnEnded += () => showCompletionSource.TrySetResult(true);
            _eventAggregator.SendMessageAsync(new SlotEvents.PopupIsOpened());
            _eventAggregator.SendMessageAsync(new SlotEvents.ShowNormalEvent(_progressiveGame.Scene, showCompletionSource, true));
            _progressiveGame.Start();
            IsPrepared = false;
        }

        /// <summary>Asks the server for the picked prize, shows it and tells it to the slot (which adds it to the balance).</summary>
        protected virtual async void OnSelection(int selection)
        {
            var response = await _miniGameRequestAsync(selection);
            _progressiveGame?.ShowResults(response, selection);
            if (response != null)
                _eventAggregator.SendMessageAsync(new SlotEvents.Win(response.ProgressivePrize));
        }

        protected virtual void OnEnded()
        {
            _progressiveGame.OnEnded -= OnEnded;
            _progressiveGame.OnSelection -= OnSelection;
            OnGameEnded?.Invoke();
        }

        public virtual void Dispose()
        {
            _progressiveGame?.Dispose();
            _progressiveGame = null;
        }
    }
}
