/*
 * Drives the board game around the popup. A run starts from a board button click, from a
 * MonopolyStartEvent, or at game init when a step is still available. PrepareMonopoly locks the
 * button, shows a global overlay, hides the game scene and fetches a start-game response, then
 * shows the popup. Its finally block restores the overlay and scene, sends MonopolyEndEvent and
 * may unlock the button. The popup's Drop triggers a collect request and a dice move, and Win pays
 * the landed field by prize type: coins, quest, free spins or bonus game. Run and the
 * reel-acceleration handler lock and unlock the button around spins.
 */
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using Evtero.Components;
using Evtero.Fsm;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot200.Monopoly
{
    internal class Slot200MonopolyControlComponent : ListenerSlotComponent, IListener<MonopolyStartEvent>, IRunnerComponent
    {
        /// <summary>
        /// Shared board state: DiceWinValue and SetCurrentPosAfterDrop on it are called here in
        /// that order.
        /// </summary>
        private readonly Slot200ModelRequestHelperComponent _requestHelper;
        private GameComponent _monopolyButton;
        private Slot200MonopolyPopup _view;
        /// <summary>
        /// Set when a free-spins prize is won, so the finally block in PrepareMonopoly leaves the
        /// button locked.
        /// </summary>
        private bool _freeSpinsStarted;

        public Slot200MonopolyControlComponent(Slot200ModelRequestHelperComponent requestHelper)
        {
            _requestHelper = requestHelper;
        }

        public override void Initialize()
        {
            base.Initialize();
            _monopolyButton = MachineEnvironment.SlotScene.FindById<GameComponent>("board_btn");
            _monopolyButton.SubscribeOnClicked(OpenMonopoly);
        }

        public override void Subscribe()
        {
            base.Subscribe();

            GameStateMachine.InitGame.Entered += OnInitGame;
            MachineEnvironment.ReelEngine.ReelAccelerated += OnReelAccelerated;
        }

        public override void Unsubscribe()
        {
            // The null check lets Unsubscribe run when no state machine is set.
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.Entered -= OnInitGame;
            }

            MachineEnvironment.ReelEngine.ReelAccelerated -= OnReelAccelerated;

            base.Unsubscribe();
        }

        public async void OpenMonopoly()
        {
            _monopolyButton.SetIsTouchable(false);

            await PrepareMonopoly();
        }

        public void Handle(MonopolyStartEvent message)
        {
            // The task is not awaited, so the handler returns while the board is still running.
            PrepareMonopoly();
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // After a spin, unlocks the button only if it is not in its "dis" state, no free spins
            // are pending, and the grid lacks the pair that starts the board; in that last case
            // PrepareMonopoly's finally block decides instead.
            if (_monopolyButton.GetStateMachine().GetActiveStates().First().Id != "dis" &&
                CurrentResponse.FreeSpins.Count == 0 && !IsDiceOnField())
            {
                _monopolyButton.SetIsTouchable(true);
            }
        }
        
        private void OnReelAccelerated(int reelIndex)
        {
            // Locks the button once reel 0 accelerates, except in the "dis" state or during free
            // spins.
            if (_monopolyButton.GetStateMachine().GetActiveStates().First().Id != "dis" && reelIndex == 0 && CurrentResponse.FreeSpins.Count == 0)
            {
                _monopolyButton.SetIsTouchable(false);
            }
        }

        private async void OnInitGame()
        {
            // At game start, a pending step reopens the board directly, without the overlay, scene
            // change and request that PrepareMonopoly adds.
            if (_requestHelper.AvaliableStep)
            {
                await ShowMonopolyAsync();
            }
        }

        private async Task PrepareMonopoly()
        {
            _monopolyButton.SetIsTouchable(false);
            _freeSpinsStarted = false;

            // The overlay stays up for the whole request and popup, and it is disposed in the
            // finally block.
            var overlay = new ShowGlobalOverlayEvent();
            MachineEnvironment.EventAggregator.SendMessage(overlay);
            
            MachineEnvironment.GameScene.Active = false;
            try
            {
                var response = await _requestHelper.GetStartGameResponseAsync();
                // A null response ends the run, and the finally block still restores the scene and
                // the button.
                if (response == null) return;

                await ShowMonopolyAsync();
            }
            catch (System.OperationCanceledException)
            {
                // A cancelled request ends quietly; cleanup still runs in the finally block.
                return;
            }
            finally
            {
                // Runs on every path, including cancellation, so the overlay and the scene are
                // always restored, and the button is unlocked when the lock rules allow it.
                overlay.Overlay.Dispose();


                MachineEnvironment.EventAggregator.SendMessage(new MonopolyEndEvent());
                
                MachineEnvironment.GameScene.Active = true;
                if (_monopolyButton.GetStateMachine().GetActiveStates().First().Id != "dis" &&
                    !_freeSpinsStarted && CurrentResponse.FreeSpins.Count == 0)
                {
                    _monopolyButton.SetIsTouchable(true);
                }
            }
        }

        private async Task ShowMonopolyAsync()
        {
            // The using block disposes the popup once ShowCompletionSource completes, which
            // happens in the popup's ClosePopup.
            using (var popup = await MachineEnvironment.SlotUiControlFactory.CreateAndInitializeAsync<Slot200MonopolyPopup>())
            {
                // The start field and the choice between dice and close button come from the
                // helper's current state.
                popup.Init(MachineEnvironment, _requestHelper.CurrentPos, _requestHelper.AvaliableStep);
                _view = popup;

                var showNormalEvent = new SlotEvents.ShowNormalEvent((GameComponent) popup.Root,
                    popup.ShowCompletionSource, true);
                MachineEnvironment.EventAggregator.SendMessage(showNormalEvent);

                popup.Drop += HasDropDice;
                popup.Win += WinMonopoly;

                await popup.ShowCompletionSource.Task;
            }
        }

        private async void HasDropDice()
        {
            // With a null result the method stops, so the popup stays open with its dice button
            // already disabled.
            var result = await _requestHelper.CollectItemAsync<FarmCollectResponse>(0, MachineEnvironment.CancellationTokenSource.Token);
            if (result == null) return;

            var winValue = _requestHelper.DiceWinValue(result);

            // CurrentPos is still the old position here, because SetCurrentPosAfterDrop runs only
            // in WinMonopoly.
            _view.NextMove(winValue, _requestHelper.CurrentPos);
        }

        private async void WinMonopoly()
        {
            // Commits the target so that CurrentWin is the landed field before its prize type is
            // read.
            _requestHelper.SetCurrentPosAfterDrop();

            var collectResponse = (FarmCollectResponse) _requestHelper.LastCollectResponse;
            switch (_requestHelper.CurrentWin.PrizeType)
            {
                case "COINS_MULTIPLIER":
                    // Waits until the coins popup is closed, then closes the board and sends the
                    // win amount.
                    await _view.ShowCoinsPopup((long) collectResponse.collectWin);
                    _view.ClosePopup();
                    UpdateBalance((long) collectResponse.collectWin);

                    break;
                case "QUEST":
                    await _view.ShowQuestPopup( (int) collectResponse.CardMessage.PrizeValue, (long)collectResponse.collectWin);
                    _view.ClosePopup();
                    UpdateBalance((long) collectResponse.collectWin);

                    break;
                case "FREE_SPINS":
                    // Set before ClosePopup, because closing completes the show task and lets
                    // PrepareMonopoly's finally block read this flag.
                    _freeSpinsStarted = true;
                    _view.ClosePopup();

                    TryToStartFreeSpins(_requestHelper.LastCollectResponse);
                    break;
                case "BONUS_GAME":
                    _view.ClosePopup();
                    TryToStartBonusGame(_requestHelper.LastCollectResponse);
                    // Any other prize type matches no case, so the board popup stays open.
                    break;
            }
        }

        protected void TryToStartBonusGame(CollectResponse collectResponse)
        {
            if (collectResponse == null)
            {
                return;
            }

            var response = GameStateMachine.Idle.CurrentResponse;
            // The chosen room is written to the spin result if one exists, otherwise to the game
            // response's last spin result.
            if (MachineEnvironment.ResponseWrapper.SpinResult != null)
                MachineEnvironment.ResponseWrapper.SpinResult.bonusChoosenRoom = collectResponse.bonusGameId;
            else
                MachineEnvironment.ResponseWrapper.GameResponse.lastSpinResult.bonusChoosenRoom =
                    collectResponse.bonusGameId;
            response.BonusRoom = collectResponse.bonusGameId;
            response.IsBonus = true;
            var awaiter = new Awaiter<bool>(true);
            awaiter.AddRef();

            // SubGameId is fixed at 200, and StartRound reuses the bonus game id just stored on
            // the response.
            var bonusGameParams = new MinigameStartParams
            {
                GameId = collectResponse.bonusGameId,
                SubGameId = 200,
                StartRound = response.BonusRoom,
                ClearScreen = true,
                SceneVersion = ContentSystem.Scenes.SceneVersion.V3
            };

            bonusGameParams.ProgressiveBonus = new ProgressiveBonus(bonusGameParams.SubGameId, bonusGameParams.StartRound);

            bonusGameParams.Bet = new GameFeatureModel
            {
                Id = response.Bet.Id,
                Value = (double) response.Bet.Value
            };

            bonusGameParams.LinesCount = response.LinesCount;

            var onBonus = new SlotEvents.OnBonus(awaiter, bonusGameParams);

            MachineEnvironment.EventAggregator.SendMessage(onBonus);
        }

        async void TryToStartFreeSpins(CollectResponse collectResponse)
        {
            var awaiter = new Awaiter();
            awaiter.AddRef();

            var freeSpinsQuantity = collectResponse.freeSpinsCount;

            var startFsEvent = new Start(awaiter, 0, freeSpinsQuantity, freeSpinsQuantity, 0);
            MachineEnvironment.EventAggregator.SendMessage(startFsEvent);
            // Its own reference held while the start is sent; the listeners hold theirs.
            awaiter.Release();

            // The count update and the first spin wait until the free-spin start has finished.
            await awaiter;

            var updateFsEvent = new UpdateCount(freeSpinsQuantity, freeSpinsQuantity, 0);
            MachineEnvironment.EventAggregator.SendMessage(updateFsEvent);

            GameStateMachine.DoSpin();
        }
        
        private void UpdateBalance(long winAmount)
        {
            // Sent without waiting: the footer shows the win, and the slot game adds it to the balance.
            MachineEnvironment.EventAggregator.SendMessageAsync(new SlotEvents.Win(winAmount, 0));
        }

        private bool IsDiceOnField()
        {
            // Same test as MonopolyStarterComponent: the value 13 at row 1 of reels 1 and 3.
            return CurrentResponse.ViewReels[1][1] == 13 && CurrentResponse.ViewReels[3][1] == 13;
        }
    }
}
