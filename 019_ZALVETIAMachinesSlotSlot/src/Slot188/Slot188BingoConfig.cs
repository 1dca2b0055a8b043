/*
 * Bingo timing and count settings for Slot188. Each is a settable property with a default, so it
 * keeps that default unless set; how each value is applied is up to the code that reads
 * IBingoConfig.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot188
{
    using Bingo;

    public class Slot188BingoConfig: IBingoConfig
    {
        public int BingoFlyDuration { get; set; } = 600;

        public int BonusFlyDuration { get; set; } = 500;

        public int SurprizeMonkeyWaitDuration { get; set; } = 100;

        public int BingoDelayBeforePlayWinLine { get; set; } = 1500;

        public int BingoWinLineDuration { get; set; } = 150;

        public int BingoWinLineDelayDuration { get; set; } = 900;

        public bool[] BingoWinLineDelayStates { get; set; } = new []
        { 
            true, true, false, false, false 
        };

        public int BingoInstantPlayAmount { get; set; } = 3;

        public int BingoInstantPlayDelay { get; set; } = 900;
    }
}
