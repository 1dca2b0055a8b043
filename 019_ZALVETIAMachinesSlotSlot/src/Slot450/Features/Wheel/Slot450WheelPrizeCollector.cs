using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel
{
    /// <summary>
    /// The wheel bonus's win: seeded with the bonus's win so far (the last spin's accumulated win, or the start's
    /// wheel win when the game resumes in the bonus), each played wheel's coin prize (its value times the bet, the bet
    /// provider's, as the wheel's screen shows it: the wheel's answer tells none) added as it is collected, a won jackpot's value as its
    /// popup shows it (which its end popup adds to the accumulated win too), and the footer told the win.
    /// </summary>
    public class Slot450WheelPrizeCollector
    {
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Slot450MaasStartGameModel> _startGameResponseProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISlot450BetProvider _betProvider;
        private readonly ISlot450WheelDataProvider _wheelDataProvider;
        private readonly Slot450JackpotPopupController _jackpotPopupController;

        public Slot450WheelPrizeCollector(IResponseProvider<Slot450MaasSpinModel> responseProvider,
            IResponseProvider<Slot450MaasStartGameModel> startGameResponseProvider, IEventAggregator eventAggregator,
            ISlot450BetProvider betProvider, ISlot450WheelDataProvider wheelDataProvider, Slot450JackpotPopupController jackpotPopupController)
        {
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _eventAggregator = eventAggregator;
            _betProvider = betProvider;
            _wheelDataProvider = wheelDataProvider;
            _jackpotPopupController = jackpotPopupController;
        }

        public double WinAmount { get; private set; }

        public void ResetWinAmount()
        {
            WinAmount = 0;
        }

        public Task SetInitialWinAmountAsync(CancellationToken token)
        {
            WinAmount = _responseProvider.Current?.FreeSpinAccumulatedWin ?? _startGameResponseProvider.Current?.WheelAccumulatedWin ?? 0;
            return ShowWinAsync(token);
        }

        public Task CollectPrizeAsync(CancellationToken token)
        {
            var response = _responseProvider.Current;
            var playedWheel = response?.PlayedWheel;
            var wonWedge = playedWheel?.Wheel?.Wedges?.FirstOrDefault(w => w.WedgeId == playedWheel.WonWedgeId);
            if (wonWedge?.Prize != null && wonWedge.Prize.PrizeType == Slot450WheelPrizeType.COIN)
                WinAmount += wonWedge.Prize.Value * _betProvider.GetBetValue();
            if (wonWedge?.Prize != null && wonWedge.Prize.PrizeType == Slot450WheelPrizeType.JACKPOT)
                WinAmount += _jackpotPopupController.GetJackpotValue(_wheelDataProvider.GetWonJackpotId());
            return ShowWinAsync(token);
        }

        private Task ShowWinAsync(CancellationToken token)
        {
            return token.IsCancellationRequested
                ? Task.CompletedTask
                : _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent((long)WinAmount));
        }
    }
}
