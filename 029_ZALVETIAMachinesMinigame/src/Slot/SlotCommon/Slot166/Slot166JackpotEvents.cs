namespace ZALVETIA.Machines.Slot.SlotCommon.Slot166
{
    /// <summary>
    /// Machine 166's jackpot wheel asks the slot what the jackpot its token names pays (a listener holds it (AddRef) while
    /// it sets Prize; awaiting it goes on at once where nobody holds it, with none).
    /// </summary>
    public class JackpotGetWinEvent : ReelsEngine.Awaiter
    {
        public JackpotGetWinEvent(string token)
        {
            Token = token;
        }

        public string Token { get; }

        public double Prize { get; set; }
    }

    /// <summary>The jackpot wheel asks the slot which of its jackpots pays the prize (Index, the first where nobody answers).</summary>
    public class Slot166GetJackpotIndexEvent : ReelsEngine.Awaiter
    {
        public Slot166GetJackpotIndexEvent(double prize)
        {
            Prize = prize;
        }

        public double Prize { get; }

        public int Index { get; set; }
    }

    /// <summary>The jackpot wheel tells the slot the jackpot tier it reached.</summary>
    public class Slot166SetJackpotEvent
    {
        public Slot166SetJackpotEvent(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }
}
