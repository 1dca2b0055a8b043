/*
 * Shows a scatter minigame popup when the state machine enters Scatter, or when it enters Idle
 * with a response still flagged as a scatter. Load takes the scatter request delegate, the
 * resource factory and the environment from the context, and Subscribe hooks the two state
 * entries. Subclasses build the popup through CreateScatterPopup. The entry handler announces
 * PopupIsOpened, then prepares, initializes, sizes and centers the popup, sends a ShowNormalEvent
 * carrying a completion source, and awaits that source. When the popup finishes, OnFinished
 * completes the source, clears the scatter flags on the current response and restarts the machine
 * according to the chosen feature.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Components;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using static ReelsEngine.EventArgs.ReSpins;
using Slots.Common;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V2
{
    internal abstract class ScatterGameSelectorComponent: SlotComponent
    {
        protected ScatterGameRequestAsync _scatterGameRequest;
        
        protected IResourceFactory _resourceFactory;

        /// <summary>
        /// A new completion source replaces this one each time a popup is shown. OnFinished
        /// completes it, which ends the await in ScatterOnEntered.
        /// </summary>
        protected TaskCompletionSource<bool> _taskCompletionSource;

        protected GameFeatureManager _gameFeatureManager;

        protected MachineEnvironment _machineEnvironment;

        protected abstract IScatterPopup CreateScatterPopup();

        public override void Load(LoadContext context)
        {
            _scatterGameRequest = context.DoScatterRequestAsync;
            _resourceFactory = context.ResourceFactory;
            _machineEnvironment = context.GameEnvironment;
        }

        public override void Subscribe()
        {
            // The base subscriptions run before the two state-entry handlers are added.
            base.Subscribe();
            GameStateMachine.Scatter.ParamedEntered += ScatterOnEntered;
            GameStateMachine.Idle.ParamedEntered += CheckScatterRecovery;
        }

        public override void Unsubscribe()
        {
            // GameStateMachine may be null at teardown, so the handlers are removed only when it
            // is present.
            if (GameStateMachine != null)
            {
                GameStateMachine.Scatter.ParamedEntered -= ScatterOnEntered;
                GameStateMachine.Idle.ParamedEntered -= CheckScatterRecovery;
            }
        }

        public override void Initialize()
        {
            _gameFeatureManager = MachineEnvironment.BetManager;
        }

        protected virtual void InitializePopup(IScatterPopup popup)
        {
            popup.Initialize();
        }

        protected virtual void PrepareSlot()
        {
            
        }
        
        /// <summary>
        /// This covers recovery. An Idle entry whose current response is still marked as a scatter
        /// goes down the same path as a Scatter entry.
        /// </summary>
        protected void CheckScatterRecovery(SpinResponse current, SpinResponse previous)
        {
            if (current.IsScatter)
            {
                ScatterOnEntered(current, previous);
            }
        }

        private async void ScatterOnEntered(SpinResponse current, SpinResponse previous)
        {
            try
            {
                // Scatters that are not of the minigame type leave at once, before PopupIsOpened
                // is sent.
                if (!current.IsScatterTypeMinigame())
                    return;

                MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
                
                PrepareSlot();

                var popup = CreateScatterPopup();
                InitializePopup(popup);
                popup.Finished += OnFinished;
                
                CorrectPopupSize(popup.Scene);
                CenterPopup(popup.Scene);

                // The source is created before the event is sent, because the event carries it to
                // its receiver. TrySetResult in OnFinished tolerates a source that is already
                // complete.
                _taskCompletionSource = new TaskCompletionSource<bool>();
                MachineEnvironment.EventAggregator.SendMessage(new ShowNormalEvent(popup.Scene, _taskCompletionSource, popup.IsShowFromCenter));
                await _taskCompletionSource.Task;
            }
            catch (OperationCanceledException e) { }
        }

        [Obsolete("Must not use this method not in a million years. It's still here for back dependency. Override its and left empty!")]
        protected virtual void CorrectPopupSize(Evtero.Components.GameComponent scene)
        {
            scene.GetTransformModel()
                .AddIpadScale();
        }

        protected virtual void CenterPopup(Evtero.Components.GameComponent scene)
        {
            Utils.CenterSceneFullPosition(scene);
        }

        protected virtual void OnFinished(GameSelected gameSelected)
        {
            // The source is completed first, so the awaiting handler ends even when nothing was
            // selected.
            _taskCompletionSource?.TrySetResult(true);
            
            if (gameSelected.Type is FeaturedType.None)
            {
                return;
            }
            var newResponse = CurrentResponse;
            // The scatter fields are cleared before any restart, so the response handed to DoStart
            // no longer reports a scatter. PopupIsClosed is sent here only in the Bonus and Coins
            // branches.
            newResponse.ScatterType = null;
            newResponse.IsScatter = false;
            switch (gameSelected.Type)
            {
                case FeaturedType.Bonus:
                    newResponse.IsBonus = true;
                    GameStateMachine.DoStart(newResponse);
                    MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsClosed>();
                    break;
                case FeaturedType.FreeSpins:
                    StartFreeSpins(gameSelected, newResponse);
                    break;
                case FeaturedType.Coins:
                    GameStateMachine.DoStart(newResponse);
                    MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsClosed>();
                    // For coins, TotalWin is the value ParseResponse computed, BetMultiplier ×
                    // total bet.
                    MachineEnvironment.EventAggregator.SendMessageAsync(new Win(gameSelected.TotalWin, 0));
                    break;
                case FeaturedType.Respins:
                    StartRespins(gameSelected, newResponse);
                    break;
            }
        }

        protected virtual void StartFreeSpins(GameSelected gameSelected, SpinResponse response)
        {
            // For free spins TotalWin holds the spin count, so with 10 free spins the current,
            // total and count fields are all set to 10.
            var totalSpins = (int) gameSelected.TotalWin;
            response.freeSpinModeId = gameSelected.SelectedInfo.Id;
            response.CurrentFreeSpins = totalSpins;
            response.TotalFreeSpins = totalSpins;
            response.FreeSpins.Count = totalSpins;
            response.FreeSpins.IsBegin = true;
            MachineEnvironment.EventAggregator.SendMessageAsync(new UpdateCount(totalSpins, totalSpins));
            MachineEnvironment.EventAggregator.SendMessageAsync(new ReelsEngine.EventArgs.FreeSpins.Recovery(totalSpins, totalSpins, 0, gameSelected.SelectedInfo.Id, response.IncreasingFreeSpinMultiplier));
            GameStateMachine.DoStart(response);
        }

        protected virtual void StartRespins(GameSelected gameSelected, SpinResponse response)
        {
            // Respins take their count from response.ReSpinCount rather than from gameSelected.
            // They call Resume instead of DoStart, so the modified response is not passed to the
            // machine.
            MachineEnvironment.EventAggregator.SendMessageAsync(new ReelsEngine.EventArgs.ReSpins.Start(new Awaiter(), response.ReSpinCount, response.ReSpinCount));
            GameStateMachine.Resume();
        }
    }
}
