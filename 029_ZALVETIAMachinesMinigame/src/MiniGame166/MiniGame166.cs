using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot106;
using ZALVETIA.Machines.Slot.SlotCommon.Slot166;

namespace ZALVETIA.Machines.Minigame.MiniGame166
{
    /// <summary>
    /// Machine 166's jackpot wheel (JackpotMiniGame166 is its jackpot event's form): its sectors are the answer's
    /// prizes (WheelStateProvider: 1 and 2 move the jackpot up as many tiers, a negative prize is spins, the others
    /// coins); a spin turns the wheel ("StartWheel") and stops it on the sector the server names ("StopWheel"); a
    /// jackpot sector moves the jackpot on, which the slot is told; once the server ends the bonus the last round
    /// shows the total win. The wheel "wheel", its jackpot's fly object "jackpot_fly" and the jackpots
    /// "jackpot_{index}" are named as no file names them (invented).
    /// </summary>
    public class MiniGame166 : MiniGamePluginV3<BonusLevelResponse, Slot166Config>
    {
        protected const string JackpotFlyActionKey = "JackpotFly";
        protected const string JackpotIncreaseActionKey = "JackpotIncrease";
        private const int JackpotFlyDuration = 500;

        protected WheelStateProvider _stateProvider;
        protected WheelInfo _wheel;
        /// <summary>The jackpot tier reached (the answer's jackpot at the start).</summary>
        protected int _currentJackpotIndex;

        public MiniGame166(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 166, gameService, startParams, game)
        {
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse response)
        {
            base.InitializeStartMessage(initMessage, response);
            var prizes = response.icons.Select(prize => (double)prize).ToList();
            _stateProvider = new WheelStateProvider(prizes);
            _currentJackpotIndex = response.jackpot;
            var config = CustomConfig.JackpotBonusWheel;
            _wheel = new WheelInfo
            {
                SectorsCount = prizes.Count,
                StartDuration = config.StartDuration,
                StopDuration = config.StopDuration,
                RotationDuration = config.RotationDuration,
                RotationFrequency = config.RotationFrequency == 0 ? 1f : config.RotationFrequency
            };
            initMessage.Picks = 1;
            initMessage.SetValue("WheelSectorsIndexes", Enumerable.Range(0, prizes.Count).ToList());
            initMessage.SetValue("WheelSectorsStates", Enumerable.Range(0, prizes.Count).Select(_stateProvider.GetState).ToList());
            initMessage.SetValue("WheelSectorsValues", Enumerable.Range(0, prizes.Count).Select(_stateProvider.GetFormatedValue).ToList());
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            yield return GetWheelRotateMessage(response);
        }

        /// <summary>The wheel turned and stopped on the server's sector; once it stands the prize is taken.</summary>
        protected virtual RoundMessage GetWheelRotateMessage(BonusLevelResponse response)
        {
            var message = new RoundMessage(MessageResult.DoBonus) { TotalWin = response.amount };
            message.DynamicActions.Add("StartWheel", new FuncIntervalAction(() => StartWheel(response), true));
            message.DynamicActions.Add("StopWheel", GetStopWheelAnimation(response.userSelection, _wheel));
            return message;
        }

        private void StartWheel(BonusLevelResponse response)
        {
            _wheel.Controller?.Dispose();
            _wheel.Controller = new RobinHoodWheelController(MiniGameEngine.CurrentRound.Scene.FindById("wheel"), _wheel.SectorsCount);
            _wheel.Controller.WheelStopped += () => OnWheelStopped(response);
            _wheel.Controller.Start(_wheel.StartDuration, _wheel.RotationFrequency);
        }

        /// <summary>Stops the wheel on the sector (the controller counts its sectors the other way round).</summary>
        protected AbstractIntervalAction GetStopWheelAnimation(int sector, WheelInfo wheel)
        {
            return new SequenceInterval(new DelayAction(wheel.RotationDuration), new FuncIntervalAction(() =>
            {
                wheel.Controller.Stop((wheel.SectorsCount - sector) % wheel.SectorsCount, wheel.StopDuration, out _);
            }, true));
        }

        private void OnWheelStopped(BonusLevelResponse response)
        {
            ProcessJackpotWinResult(response.icons[response.userSelection]);
            if (BonusGameState == BonusState.Finished || BonusGameState == BonusState.BonusEventSmall)
            {
                ProcessEndMessages(response);
                return;
            }
            // Another spin.
            MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.Next)
            {
                TotalWin = response.amount,
                Picks = 1,
                SetPicksManually = true,
                SelectionArgs = new SelectionEventArgs(0) { RestoreDefaults = true }
            });
        }

        /// <summary>A jackpot sector moves the jackpot on by its prize; the slot is told the tier reached.</summary>
        protected virtual void ProcessJackpotWinResult(long result)
        {
            if (!_stateProvider.IsJackpotWin(result))
            {
                return;
            }
            _currentJackpotIndex += (int)result;
            EventAggregator.SendMessage(new Slot166SetJackpotEvent(_currentJackpotIndex));
        }

        protected virtual void ProcessEndMessages(BonusLevelResponse response)
        {
            MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.End));
            MiniGameEngine.ProceedMessage(new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage((long)response.totalWin)));
        }

        /// <summary>The jackpot's fly object flown onto the jackpot won.</summary>
        protected AbstractIntervalAction GetFlyJackpotAction(int jackpotIndex)
        {
            var scene = MiniGameEngine.CurrentRound.Scene;
            return new Evtero.Ext.Actions.Move.MoveToObject(scene.FindById<AbstractNode>("jackpot_fly"), scene.FindById<AbstractNode>("jackpot_" + jackpotIndex))
            {
                DurationInMilliseconds = JackpotFlyDuration
            };
        }

        protected IRoundMessage GetFinishMessage(long totalWin)
        {
            var message = new RoundMessage(MessageResult.Finish) { TotalWin = totalWin };
            message.SetValue("totalWin", totalWin);
            return message;
        }

        public override void Dispose()
        {
            base.Dispose();
            _wheel?.Controller?.Dispose();
        }
    }
}
