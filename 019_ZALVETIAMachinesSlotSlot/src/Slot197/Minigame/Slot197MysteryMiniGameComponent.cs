/*
 * Plays the mystery reveal minigame once for each won mystery prize in the wheel feature, one
 * after another through a single auto-play controller, and raises JackpotWon for jackpot prizes so
 * the jackpot panel can present them. It also serves as the game awaiter: Run creates a
 * TaskCompletionSource that WaitForGameFinishAsync awaits. Run completes it after the loop, or
 * cancels it on OperationCanceledException. Initialize must run before Run, because it creates the
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using static ZALVETIA.Machines.Slot.Events.BonusEndEvents;
using ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature;
using Evtero.Ext;
using ReelsEngine;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Minigame
{
    internal class Slot197MysteryMiniGameComponent : Slot197WheelFeatureItemBase, IRunnerComponent, IAutoPlayGameAwaiter
    {
        private Slot197AutoPlayMiniGameController _gameController;
        private readonly IAutoPlayGameConfig _config;
        private readonly IPrizeStateHelper _helper;
        /// <summary>
        /// Replaced on each Run that finds mystery prizes; while it is null, WaitForGameFinishAsync
        /// returns at once.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        public event Func<int, Task> JackpotWon;

        public Slot197MysteryMiniGameComponent(IAutoPlayGameConfig config, IPrizeStateHelper helper) : base(RandomFeatureType.MysteryReveal)
        {
            _config = config;
            _helper = helper;
        }

        public override void Initialize()
        {
            base.Initialize();
            _gameController = new Slot197AutoPlayMiniGameController(MachineEnvironment.SlotScene as Evtero.Scene.V2.SceneObject, new Slot197MiniGameNameConvention(),
                _config);
            _gameController.Initialize();
        }

        public override Task TriggerAsync() => Task.FromResult(0);

        public async void Run(Awaiter<bool> awaiter)
        {
            var mysteryGamePrizes = GetMysteryGamePrizes();
            // With no mystery prizes, no start messages are sent, no reference is taken on the
            // runner and _tcs stays as it was.
            if (mysteryGamePrizes.IsNullOrEmpty())
                return;
            SendStartMessages();
            try
            {
                _tcs = new TaskCompletionSource<bool>();
                awaiter.AddRef();
                foreach (var prize in mysteryGamePrizes)
                {
                    // Uses continue rather than break, so the loop finishes quietly after a
                    // cancellation and _tcs still completes normally.
                    if (MachineEnvironment.CancellationTokenSource.IsCancellationRequested)
                        continue;

                    var winItem = _helper.GetItemValueFromPrize(prize.Value);
                    var theoWin = MachineEnvironment.BetManager.TotalFeatureValue;
                    _gameController.SetGameData(winItem, theoWin, MachineEnvironment.CancellationTokenSource);
                    // prize.Key is the prize's index in the wheel feature list, so listeners can
                    // tell which slot was revealed.
                    Action sendEventAction = () =>
                        MachineEnvironment.EventAggregator
                            .SendMessage(new Slot197Events.MysteryMiniGamePrizeShowed(prize.Key));
                    _gameController.PrizeShowed += sendEventAction;
                    try
                    {
                        await _gameController.PlayGameAsync();
                    }
                    finally
                    {
                        // Removing the handler in finally stops one prize's handler from also
                        // firing during a later prize's game.
                        _gameController.PrizeShowed -= sendEventAction;
                    }

                    // Awaiting JackpotWon holds the next reveal until the jackpot presentation has
                    // finished.
                    if (prize.Value.Type == PrizeType.Jackpot && JackpotWon != null)
                        await JackpotWon(_helper.GetJackpotIdByValue(winItem.Value));
                }
                _tcs.TrySetResult(true);
            }
            catch (OperationCanceledException)
            {
                _tcs.TrySetCanceled();
            }
            // Runs after both success and cancellation, so the runner reference is always released
            // in those cases.
            MachineEnvironment.EventAggregator.SendMessage<Slot197Events.MysteryMiniGameEnded>();
            awaiter.Release();
        }

        private void SendStartMessages()
        {
            MachineEnvironment.EventAggregator.SendMessage<Slot197Events.MysteryMiniGameReceived>();
            MachineEnvironment.EventAggregator.SendMessage<CommonJackpotWin>();
        }

        private IDictionary<int, WheelPrize> GetMysteryGamePrizes()
        {
            var prizes = (CurrentResponse ?? MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse).GetWheelFeature();
            // For example, features [won non-mystery, won mystery, unwon mystery] give {1: second
            // feature}; keys keep the original list positions.
            var result = prizes.Select((data, index) => new {data, index}).Where(x => x.data.Won && x.data.Mystery)
                .ToDictionary(x => x.index, x => x.data);
            return result;
        }

        public async Task WaitForGameFinishAsync()
        {
            try
            {
                if (_tcs != null)
                    await _tcs.Task;
            }
            catch (OperationCanceledException) { }
        }
    }
}
