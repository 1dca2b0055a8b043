/*
 * Answers wheel questions from the latest spin response, falling back to the start-game response
 * for the counter. It reports the wheel counter, the accumulated wheel win, and the jackpot id won
 * on the last played wheel, or -1 when none was won.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Wheel
{
    public class Slot421WheelDataProvider : ISlot421WheelDataProvider
    {
        /// <summary>
        /// Sentinel returned whenever no jackpot wedge was won.
        /// </summary>
        private const int InvalidJackpotId = -1;
        private const int DefaultValue = 1;

        private readonly IResponseProvider<Slot421MaasStartGameModel> _startResponseProvider;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;

        public Slot421WheelDataProvider(IResponseProvider<Slot421MaasStartGameModel> startResponseProvider,
            IResponseProvider<Slot421MaasSpinModel> responseProvider)
        {
            _startResponseProvider = startResponseProvider;
            _responseProvider = responseProvider;
        }

        public int GetCurrentCounter()
        {
            // The spin wheel's counter is used first, then the start-game wheel's counter, then 0.
            // A spin response without a wheel still falls back to the start-game one, which then
            // must be non-null.
            return _responseProvider.Current?.Wheel?.CurrentCounter ?? _startResponseProvider.Current.Wheel?.CurrentCounter ?? 0;
        }

        public long GetTotalWin()
        {
            // Requires a spin response; there is no start-game fallback here.
            return _responseProvider.Current.WheelAccumulatedWin;
        }
        
        public int GetWonJackpotId()
        {
            var playedWheel = _responseProvider.Current?.PlayedWheel;

            if (playedWheel == null)
            {
                return InvalidJackpotId;
            }

            var wonWedgeId = playedWheel.WonWedgeId;
            // The won wedge is matched by id; a missing wheel or wedge list yields null and thus
            // the sentinel.
            var wonPrize = playedWheel.Wheel?.Wedges?.FirstOrDefault(w => w.WedgeId == wonWedgeId);

            if (!IsJackpotWonValid(wonPrize))
            {
                return InvalidJackpotId;
            }

            // A prize value of -1 maps to 1 and any other value is cast to int. A value of 3 gives
            // 3; a value of -1 gives 1.
            return (int)(wonPrize.Prize.Value == -1 ? DefaultValue : wonPrize.Prize.Value);
        }

        private bool IsJackpotWonValid(Slot421WheelWedgeDto wonPrize)
        {
            // The prize type is parsed case-insensitively, so "jackpot" matches the Jackpot
            // member. Unparsable types count as not a jackpot.
            return wonPrize != null
                   && System.Enum.TryParse(wonPrize.Prize.PrizeType, true, out Slot421PrizeTypeEnum prizeType)
                   && prizeType == Slot421PrizeTypeEnum.Jackpot;
        }
    }
}
