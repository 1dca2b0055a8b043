/*
 * Translates wheel prizes into scene state names, jackpot ids and random feature types. Jackpot
 * prizes are identified only by value: 25, 50 and 250 map to minor, major and grand and to ids 0,
 * 1 and 2, and any other value throws. GetItemValueFromPrize ignores the mystery flag and throws
 * on unknown types. The state and feature type lookups check the mystery flag first and fall back
 * to mystery for unknown types.
 */
using System;
using ZALVETIA.Machines.Slot.Slot.Slot197.Minigame;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    internal class Slot197PrizeStateHelper : IPrizeStateHelper
    {
        private const int MinorJackpotValue = 25;
        private const int MajorJackpotValue = 50;
        private const int GrandJackpotValue = 250;

        public string CoinsStateId => "coins";
        
        public string MysteryStateId => "mystery";

        public string FreeSpinsStateId => "freespins";

        public Slot197PrizeItem GetItemValueFromPrize(WheelPrize prize)
        {
            string state;
            // The prize value is truncated to an integer before matching, so 25.9 is treated as 25
            // and yields minor.
            var value = (int) prize.Value;

            switch (prize.Type)
            {
                case PrizeType.Jackpot:
                    state = GetJackpotState(value);

                    break;
                case PrizeType.FreeSpins:
                    state = FreeSpinsStateId;

                    break;
                case PrizeType.Coins:
                    state = CoinsStateId;

                    break;
                default:
                    throw new InvalidOperationException($"Incorrect prize type: {prize.Type}!");
            }

            return new Slot197PrizeItem(state, value);
        }

        public string GetStateFromPrize(WheelPrize prize)
        {
            var value = (int) prize.Value;

            if (prize.Mystery)
                return MysteryStateId;

            switch (prize.Type)
            {
                case PrizeType.Jackpot:
                    return GetJackpotState(value);
                case PrizeType.FreeSpins:
                    return FreeSpinsStateId;
                case PrizeType.Coins:
                    return CoinsStateId;
                default:
                    return MysteryStateId;
            }
        }

        /// <summary>
        /// Double values are compared exactly against the constants, so 25.0 matches minor while
        /// 25.5 passed in directly throws.
        /// </summary>
        public string GetJackpotState(double value)
        {
            switch (value)
            {
                case MinorJackpotValue:
                    return "minor";
                case MajorJackpotValue:
                    return "major";
                case GrandJackpotValue:
                    return "grand";
                default:
                    throw new InvalidOperationException($"Incorrect jackpot value: {value}!");
            }
        }

        /// <summary>
        /// Ids follow the order minor, major, grand, so a value of 50 returns 1.
        /// </summary>
        public int GetJackpotIdByValue(double value)
        {
            switch (value)
            {
                case MinorJackpotValue:
                    return 0;
                case MajorJackpotValue:
                    return 1;
                case GrandJackpotValue:
                    return 2;
                default:
                    throw new InvalidOperationException($"Incorrect jackpot value: {value}!");
            }
        }

        public RandomFeatureType GetFeatureTypeForWheelPrize(WheelPrize prize)
        {
            if (prize.Mystery)
                return RandomFeatureType.MysteryMinigame;

            switch (prize.Type)
            {
                case PrizeType.Coins:
                    return RandomFeatureType.Coins;
                case PrizeType.Jackpot:
                    return RandomFeatureType.Jackpot;
                case PrizeType.FreeSpins:
                    return RandomFeatureType.FreeSpins;
                default:
                    return RandomFeatureType.MysteryMinigame;
            }
        }
    }
}
