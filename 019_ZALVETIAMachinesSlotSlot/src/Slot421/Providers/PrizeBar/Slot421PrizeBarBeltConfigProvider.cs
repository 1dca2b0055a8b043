/*
 * Builds and queries the prize belt models. Convert turns the start-response belts into models
 * rotated so that the entry at the current progress position for a bet comes first.
 * UpdateSpinBeltConfigModel re-rotates the stored start-game belts using the latest spin progress
 * for the current bet. GetCoinAwards and IsFeatureTriggerType map belt award positions onto reel
 * indexes through BeltToReelPosition, relative to the current progress. Progress is looked up per
 * bet and falls back to position 1 when no entry matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;
using Evtero.Ext;
using Evtero.Tools;
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers.PrizeBar
{
    public class Slot421PrizeBarBeltConfigProvider
    {
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameResponseProvider;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly ICondition _isFreeSpinsTrigger;
        private readonly ISlot421BetProvider _betProvider;
        
        public Slot421PrizeBarBeltConfigProvider(IResponseProvider<Slot421MaasStartGameModel> startGameResponseProvider, IResponseProvider<Slot421MaasSpinModel> responseProvider,
            IConditionProvider conditionProvider,
            ISlot421BetProvider betProvider)
        {
            _startGameResponseProvider = startGameResponseProvider;
            _responseProvider = responseProvider;
            _betProvider = betProvider;
            // The condition is resolved once by name and then evaluated on each query.
            _isFreeSpinsTrigger = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
        }
        //coming from start endpoint
        public Slot421BeltConfigModel Convert(Slot421BeltConfigDto dto, Slot421BgBeltsByBet bgBeltsByBet, Slot421BgBeltsByBet fsBeltsByBet, long targetLastBet, long averageBet)
        {
            return new Slot421BeltConfigModel
            {
                BgBelt = CovertFromDto(dto.BgBelt, bgBeltsByBet, targetLastBet),
                FsBelt = CovertFromDto(dto.FsBelt, fsBeltsByBet, targetLastBet),
                SfsBelt = CovertFromDto(dto.SfsBelt, fsBeltsByBet, averageBet),
            };
        }
        //coming from spin endpoint
        public Slot421BeltConfigModel UpdateSpinBeltConfigModel()
        {
            var initialBeltConfigModel = _startGameResponseProvider.Current.BgBeltConfigModel;
            // Falls back to the start-game progress when there is no spin response yet.
            var bgBeltInfo = _responseProvider.Current?.BgBeltsByBet ?? _startGameResponseProvider.Current?.BgBeltsByBet;
            var fsBetInfo = _responseProvider.Current?.FsBeltsByBet ?? _startGameResponseProvider.Current?.FsBeltsByBet;
            
            var currentBet = _betProvider.GetBetValue();

            // Returns null when the start response holds no belt model.
            if (initialBeltConfigModel == null)
                return null;
            
            return new Slot421BeltConfigModel
            {
                BgBelt = SortAndReorderBelt(initialBeltConfigModel.BgBelt, GetCurrentProgress(bgBeltInfo?.BeltsProgress, currentBet)),
                FsBelt = SortAndReorderBelt(initialBeltConfigModel.FsBelt, GetCurrentProgress(fsBetInfo?.BeltsProgress, currentBet)),
                SfsBelt = SortAndReorderBelt(initialBeltConfigModel.SfsBelt, GetCurrentProgress(fsBetInfo?.BeltsProgress, currentBet)),
            };
        }
        
        public int GetBeltSize()
        {
            // Super free spins use the SfsBelt length. Every other mode, including having no spin
            // response, uses the BgBelt length.
            if (_responseProvider.Current?.FreeSpinMode == Slot421FreeSpinModeEnum.SuperFreeSpins)
                return _startGameResponseProvider.Current.BgBeltConfigModel.SfsBelt.Count;
            else
                return _startGameResponseProvider.Current.BgBeltConfigModel.BgBelt.Count;
        }

        public List<Slot421PrizeModel> ConvertAwards(List<Slot421PrizeDto> sourceBeltAwards)
        {
            if (sourceBeltAwards.IsNullOrEmpty())
            {
                return new List<Slot421PrizeModel>();
            }
            // Sorted by Position, so award order does not depend on the order in the response.
            return sourceBeltAwards.Select(ConvertDtoPrizeToModel).OrderBy(p => p.Position).ToList();
        }
        
        public Slot421PrizeModel GetCoinAwards(int reel, int reelCount)
        {
            var prizes = _responseProvider.Current.BeltAwards.Where(p => p.PrizeType == Slot421PrizeTypeEnum.Coins).ToList();

            if(prizes.IsNullOrEmpty())
                return null;
            
            // Free-spin progress is used only during free spins that are not the triggering spin.
            // Otherwise base-game progress is used.
            var currentBeltPosition = GetCurrentProgressByBet(!_isFreeSpinsTrigger.IsSatisfied() && _responseProvider.Current.TotalFreeSpinCount > 0);
            
            foreach (var beltAward in prizes)
            {
                if (BeltToReelPosition(currentBeltPosition, beltAward.Position, reelCount) == reel)
                    return beltAward;
            }

            return null;
        }
        //Used for new feature wheel/freeSpins
        public bool IsFeatureTriggerType(int reel, int reelCount)
        {
            Slot421PrizeTypeEnum prizeType = GetPrizeTypeToCheck();
            
            var prizes = _responseProvider.Current.BeltAwards.Where(p => p.PrizeType == prizeType).ToList();
            
            if (prizes.IsNullOrEmpty()) return false;
            
            foreach (var prize in prizes)
            {
                // Filtered prizes can only be Coins when NextRoute is neither wheel nor freeSpin,
                // so in that case the loop skips every prize and returns false.
                if (prize.PrizeType == Slot421PrizeTypeEnum.Coins) continue;
                
                int currentBeltPosition = GetCurrentProgressByBet(!_isFreeSpinsTrigger.IsSatisfied() && _responseProvider.Current.TotalFreeSpinCount > 0);
                if (BeltToReelPosition(currentBeltPosition, prize.Position, reelCount) == reel)
                    return true;
            }

            return false;
        }
        
        private Slot421PrizeTypeEnum GetPrizeTypeToCheck()
        {
            // Route names are matched exactly. Any other route, including null, selects Coins.
            return _responseProvider.Current.NextRoute switch
            {
                "wheel" => Slot421PrizeTypeEnum.Wheel_Trigger,
                "freeSpin" => Slot421PrizeTypeEnum.Fs_Trigger,
                _ => Slot421PrizeTypeEnum.Coins
            };
        }
        
        /// <summary>
        /// Defaults to the base-game progress table, and isFreeSpin switches to the free-spin
        /// table. Both are read for the current bet.
        /// </summary>
        private int GetCurrentProgressByBet(bool isFreeSpin = false)
        {
            var beltProgressionByBet = _responseProvider.Current?.BgBeltsByBet;
            var currentBet = _betProvider.GetBetValue();
            
            if (isFreeSpin)
                beltProgressionByBet = _responseProvider.Current?.FsBeltsByBet;
            
            return GetCurrentProgress(beltProgressionByBet?.BeltsProgress, currentBet);
        }

        private List<Slot421PrizeModel> CovertFromDto(List<Slot421PrizeDto> belt, Slot421BgBeltsByBet beltProgressionByBet, long targetLastBet)
        {
            var convertedBelt = new List<Slot421PrizeModel>();
            
            // A null or empty belt yields an empty list without a progress lookup.
            if (belt.IsNullOrEmpty())
                return convertedBelt;
            
            convertedBelt.AddRange(belt.Select(ConvertDtoPrizeToModel));
            int currentPosition = GetCurrentProgress(beltProgressionByBet?.BeltsProgress, targetLastBet);
            convertedBelt = SortAndReorderBelt(convertedBelt, currentPosition);
            return convertedBelt;
        }

        private int BeltToReelPosition(int currentBeltPosition, int beltAwardPosition, int reelCount)
        {
            int beltSize = GetBeltSize();
            // Example with belt size 12, progress 10, an award at position 2 and 5 reels: (2 - 10
            // + 12) % 12 = 4, then 4 % 5 = 4, giving reel 4. Adding beltSize keeps the dividend
            // non-negative when the award lies behind the progress. A belt size or reel count of
            // zero throws DivideByZeroException.
            return (beltAwardPosition - currentBeltPosition + beltSize) % beltSize % reelCount;
        }
        
        private int GetCurrentProgress(List<Slot421BeltProgressDto> beltsProgress, long targetLastBet)
        {
            // The first entry whose bet equals the target is used, and later duplicates are
            // ignored.
            int? currentPosition = beltsProgress?.FirstOrDefault(p => p.Bet == targetLastBet)?.CurrentPosition;
            
            if (!currentPosition.HasValue)
            {
                // No progress list, or no entry for this bet, gives position 1.
                return 1;
            }

            return currentPosition.GetValueOrDefault();
        }
        
        private List<Slot421PrizeModel> SortAndReorderBelt(List<Slot421PrizeModel> bgBelt, int currentPosition)
        {
            bgBelt = bgBelt.OrderBy(prize => prize.Position).ToList();
            // Example with positions 1 to 6 and current position 4: the index is 3, so the result
            // is 4, 5, 6, 1, 2, 3. When no entry has the current position (index -1), or it is
            // already first (index 0), the sorted belt is returned unrotated.
            int currentCardIndex = bgBelt.FindIndex(prize => prize.Position == currentPosition);
            if (currentCardIndex > 0)
            {
                return bgBelt.Skip(currentCardIndex).Concat(bgBelt.Take(currentCardIndex)).ToList();
            }
            
            return bgBelt;
        }
        
        private Slot421PrizeTypeEnum GetPrizeType(Slot421PrizeDto prizeDto)
        {
            // The parse is case-insensitive. Unknown or null type strings fall back to Coins.
            if (Enum.TryParse(prizeDto.PrizeType, true, out Slot421PrizeTypeEnum type))
                return type;
            
            return Slot421PrizeTypeEnum.Coins;
        }
        private Slot421PrizeModel ConvertDtoPrizeToModel(Slot421PrizeDto dto)
        {
            return new Slot421PrizeModel
            {
                Multiplier = dto.Multiplier,
                Position = dto.Position,
                PrizeType = GetPrizeType(dto)
            };
        }
    }
}
