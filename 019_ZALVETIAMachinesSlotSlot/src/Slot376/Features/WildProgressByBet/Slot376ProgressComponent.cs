using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.Progress;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    /// <summary>
    /// Slot376's wild progress by bet as the machine plays: the bar's length the player chose (one of the lengths, kept in
    /// the shared data's "ActiveProgression", which its spins send), whether the bet played has progress made, and the
    /// progress controller driven as the game starts, as the bet changes and as each spin comes back to idle: the
    /// progress the answers told, its state (the footer held while it is completed), the sticky wilds of a completed
    /// progress, then its reset. Its button (`spin_progress_button`, state `disabled`: invented) is off while a progress
    /// is made.
    /// </summary>
    public class Slot376ProgressComponent : ListenerSlotComponent, IListener<BetChanged>
    {
        public const string ActiveProgressionTag = "ActiveProgression";
        public static readonly IReadOnlyList<int> Lengths = new[] { 10, 15, 20 };

        private readonly ISlot376SpinProgressController _progressController;
        private readonly IProgressBarSizeCalculator _sizeCalculator;
        private readonly IProgressByBetDataProvider _dataProvider;
        private readonly ISlotStateProvider _slotStateProvider;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly IEventAggregator _eventAggregator;
        private readonly IBetManagerProvider _betManagerProvider;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;
        private readonly ISlotSceneProvider _sceneProvider;
        private readonly IStageHolder _stageHolder;

        /// <summary>The index of the bar's length among the lengths.</summary>
        public int _progressBarSize;

        /// <summary>Whether the bet played has progress made (its length can't change).</summary>
        public bool _activeProgress;

        public Slot376ProgressComponent(ISlot376SpinProgressController progressController, IProgressBarSizeCalculator sizeCalculator,
            IProgressByBetDataProvider dataProvider, ISlotStateProvider slotStateProvider, ISlotSharedDataStorage sharedDataStorage,
            IEventAggregator eventAggregator, IBetManagerProvider betManagerProvider, IGameStateMachine<SpinResponse> gameStateMachine,
            ISlotSceneProvider sceneProvider, IStageHolder stageHolder)
        {
            _progressController = progressController;
            _sizeCalculator = sizeCalculator;
            _dataProvider = dataProvider;
            _slotStateProvider = slotStateProvider;
            _sharedDataStorage = sharedDataStorage;
            _eventAggregator = eventAggregator;
            _betManagerProvider = betManagerProvider;
            _gameStateMachine = gameStateMachine;
            _sceneProvider = sceneProvider;
            _stageHolder = stageHolder;
            _progressBarSize = System.Math.Max(0, Size.IndexOf(sharedDataStorage.Get(ActiveProgressionTag, Lengths[0])));
        }

        public List<int> Size => new List<int>(Lengths);

        private long BetValue => _betManagerProvider.BetManager.GetBetValue(_betManagerProvider.BetManager.BetId);

        private CancellationToken Token => _stageHolder.CurrentStage?.StageCancellationToken ?? CancellationToken.None;

        public override void Subscribe()
        {
            base.Subscribe();
            _eventAggregator.AddListener(_progressController);
            _gameStateMachine.GetIdle().ParamedEntering += OnIdle;
        }

        public override void Unsubscribe()
        {
            _gameStateMachine.GetIdle().ParamedEntering -= OnIdle;
            _eventAggregator.RemoveListener(_progressController);
            base.Unsubscribe();
        }

        public override void Initialize()
        {
            base.Initialize();
            _progressController.UpdateModel();
            _progressController.SetBetStateAsync(BetValue, Token).TrackError();
        }

        public void Handle(BetChanged message)
        {
            CalculateActiveProgressOnBet();
            _progressController.SetBetStateAsync(BetValue, Token).TrackError();
        }

        public void CalculateActiveProgressOnBet()
        {
            _activeProgress = _sizeCalculator.ProgressByBetItemModel()?.Value > 0;
            var size = _sizeCalculator.CalculateSize();
            if (size >= 0)
            {
                _progressBarSize = size;
            }
        }

        public bool SlotInBaseGame() => !_slotStateProvider.IsFreespins;

        public void DisableButton() =>
            _sceneProvider.SlotScene?.FindById<ControlNode>("spin_progress_button")?.PostStateMachineEvent("disabled");

        public void ResetProgressBar() => _eventAggregator.SendMessage<SlotEvents.ProgressBarSelectionPopupClosed>();

        public void UpdateProgressBarSize(int size)
        {
            if (Size.Contains(size))
            {
                _progressBarSize = Size.IndexOf(size);
            }
        }

        public void UpdateRequestParams() => _sharedDataStorage.Set(ActiveProgressionTag, Size[_progressBarSize]);

        private void OnIdle(SpinResponse current, SpinResponse previous)
        {
            // (a spin's answer: the start's comes with none before it)
            if (previous != null && current != previous)
            {
                UpdateAfterSpinAsync(Token).TrackError();
            }
        }

        private async Task UpdateAfterSpinAsync(CancellationToken token)
        {
            _progressController.UpdateModel();
            CalculateActiveProgressOnBet();
            await _progressController.UpdateStateAsync(token, !SlotInBaseGame());
            await _progressController.TriggerWildsAsync(token);
            await _progressController.ResetProgressAsync(token);
        }
    }
}
