/*
 * Answers questions about the latest wheel result by reading the current spin model: total win,
 * won jackpot id, frame count and free-spin count. The won wedge is found by matching WonWedgeId
 * against the wheel's wedges. The jackpot id is read from the value of a JACKPOT prize, and the
 * frame count comes from the config entry for the won prize's type.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel
{
    public class Slot450WheelDataProvider : ISlot450WheelDataProvider
    {
        /// <summary>
        /// Returned when no jackpot was won; a JACKPOT prize whose value is also -1 is reported as
        /// DefaultValue instead.
        /// </summary>
        private const int InvalidJackpotId = -1;
        private const int DefaultValue = 1;
        
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        private readonly Slot450MainConfig _config;
        
        public Slot450WheelDataProvider(IResponseProvider<Slot450MaasSpinModel> responseProvider,
            Slot450MainConfig config)
        {
            _responseProvider = responseProvider;
            _config = config;
        }
        
        /// <summary>
        /// The total is the accumulated free-spin win of the latest response, which the wheel route
        /// fills from AccumulatedWin.
        /// </summary>
        public long GetTotalWin()
        {
            return _responseProvider.Current.FreeSpinAccumulatedWin;
        }

        /// <summary>
        /// For example, a won wedge with a JACKPOT prize of value 3 gives 3 and one of value -1
        /// gives 1. A won wedge with another prize type, no matching wedge or no played wheel gives
        /// -1.
        /// </summary>
        public int GetWonJackpotId()
        {
            var playedWheel = _responseProvider.Current?.PlayedWheel;
            if (playedWheel == null)
            {
                return InvalidJackpotId;
            }
            
            var wonWedgeId = playedWheel.WonWedgeId;
            var wonPrize = playedWheel.Wheel?.Wedges
                ?.FirstOrDefault(w => w.WedgeId == wonWedgeId);

            return IsJackpotWonValid(wonPrize)
                ? (wonPrize.Prize.Value == InvalidJackpotId ? DefaultValue : (int)wonPrize.Prize.Value)
                : InvalidJackpotId;
        }

        /// <summary>
        /// Returns 0 when there is no played wheel, no matching wedge or no config entry for the
        /// prize type; if several config entries share the type, the first one is used.
        /// </summary>
        public int GetFramesCount()
        {
            var playedWheel = _responseProvider.Current?.PlayedWheel;
            if (playedWheel == null)
            {
                return 0;
            }
            
            var wonWedgeId = playedWheel.WonWedgeId;
            var wonPrize = playedWheel.Wheel?.Wedges
                ?.FirstOrDefault(w => w.WedgeId == wonWedgeId);

            if (wonPrize == null)
            {
                return 0;
            }
            
            var prizeInfo = _config.WheelConfig.Prizes
                .FirstOrDefault(x => x.PrizeType == wonPrize.Prize.PrizeType);

            return prizeInfo?.FramesCount ?? 0;
        }

        /// <summary>
        /// This is the total free-spin count, not the number newly won on this wheel.
        /// </summary>
        public int GetFreeSpinsCount()
        {
            return _responseProvider.Current.TotalFreeSpinCount;
        }

        private bool IsJackpotWonValid(Slot450WheelWedgeModel wonPrize)
        {
            return wonPrize != null && wonPrize.Prize.PrizeType == Slot450WheelPrizeType.JACKPOT;
        }
    }
}
