/*
 * Wheel feature settings. Sound, button and content ids, counts and timings are settable, while
 * the prize table is fixed in code. Each prize pairs a Slot450WheelPrizeType with a wheel state
 * name and fills only the fields its type uses.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Configs
{
    public class Slot450WheelConfig
    {
        /// <summary>
        /// Background sounds are split by wheel kind, while the play and stop sounds are shared by
        /// both wheels.
        /// </summary>
        public string RegularWheelBgSoundId { get; set; }
        public string SuperWheelBgSoundId { get; set; }
        public string WheelPlaySoundId { get; set; }
        public string WheelStopSoundId { get; set; }
        public int RegularWheelPrizeFakeReelsCount { get; set; }
        public int SuperWheelPrizeFakeReelsCount { get; set; }
        public int PrizesShownCount { get; set; }
        public int PrizeResetId { get; set; }
        public int RegularWheelWonPrizeId { get; set; }
        public int SuperWheelWonPrizeId { get; set; }
        public string SpinButtonId { get; set; }
        public string SpinButtonActiveStateId { get; set; }
        public string SpinButtonDisabledStateId { get; set; }
        public string RegularWheelContentId { get; set; }
        public string SuperWheelContentId { get; set; }
        public string PrizeCoinTextId { get; set; }
        public int IdleTime { get; set; }

        /// <summary>
        /// A readonly field, so the list reference cannot be swapped, but its entries can still be
        /// changed. It holds eleven prizes, and the index in each PrizeStateName matches the list
        /// position, from wh_0 at index 0 to wh_10 at index 10. Free-spin prizes give 7 spins with
        /// 2, 3 or 5 frames, and 10 or 15 spins with 2 or 3 frames. Jackpot prizes use ids 2, 4 and
        /// 5, which Slot450JackpotsConfig maps to major, grand and mega.
        /// </summary>
        public readonly List<Slot450WheelPrizeInfo> Prizes = new List<Slot450WheelPrizeInfo>
        {
            new Slot450WheelPrizeInfo
            {
                // The spin-again entry sets no frames, free spins or jackpot id, and leaves those
                // fields unset.
                PrizeType = Slot450WheelPrizeType.SPIN_AGAIN_WITH_COIN_PRIZE,
                PrizeStateName = "wh_0"
            },

            new Slot450WheelPrizeInfo
            {
                PrizeType = Slot450WheelPrizeType.FS_WITH_2_FRAMES,
                PrizeStateName = "wh_1",
                FramesCount = 2,
                FreeSpinsCount = 7
            },

            new Slot450WheelPrizeInfo
            {
                PrizeType = Slot450WheelPrizeType.FS_WITH_3_FRAMES,
                PrizeStateName = "wh_2",
                FramesCount = 3,
                FreeSpinsCount = 7
            },

            new Slot450WheelPrizeInfo
            {
                PrizeType = Slot450WheelPrizeType.FS_WITH_5_FRAMES,
                PrizeStateName = "wh_3",
                FramesCount = 5,
                FreeSpinsCount = 7
            },

            new Slot450WheelPrizeInfo
            {
                PrizeType = Slot450WheelPrizeType.FS_WITH_2_FRAMES,
                PrizeStateName = "wh_4",
                FramesCount = 2,
                FreeSpinsCount = 10
            },

            new Slot450WheelPrizeInfo
            {
                PrizeType = Slot450WheelPrizeType.FS_WITH_3_FRAMES,
                PrizeStateName = "wh_5",
                FramesCount = 3,
                FreeSpinsCount = 10
            },

            new Slot450WheelPrizeInfo
            {
                PrizeType = Slot450WheelPrizeType.FS_WITH_2_FRAMES,
                PrizeStateName = "wh_6",
                FramesCount = 2,
                FreeSpinsCount = 15
            },

            new Slot450WheelPrizeInfo
            {
                PrizeType = Slot450WheelPrizeType.FS_WITH_3_FRAMES,
                PrizeStateName = "wh_7",
                FramesCount = 3,
                FreeSpinsCount = 15
            },

            new Slot450WheelPrizeInfo
            {
                PrizeType = Slot450WheelPrizeType.JACKPOT,
                JackpotId = 2,
                PrizeStateName = "wh_8"
            },

            new Slot450WheelPrizeInfo
            {
                PrizeType = Slot450WheelPrizeType.JACKPOT,
                JackpotId = 4,
                PrizeStateName = "wh_9"
            },

            new Slot450WheelPrizeInfo
            {
                PrizeType = Slot450WheelPrizeType.JACKPOT,
                JackpotId = 5,
                PrizeStateName = "wh_10"
            }
        };
    }
}
