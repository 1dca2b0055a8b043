using System.Collections.Generic;
using Evtero.Actions.Interval;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot
{
    /// <summary>
    /// One jackpot of a jackpot panel: its progressive state's id, its counter's text, the objects its win (and its
    /// dimming) shows, and the values its counter rolls between; a won jackpot carries its win and the jackpot icons
    /// the spin showed.
    /// </summary>
    public class Slot134JackpotItem
    {
        public int StateId;
        public GameComponent Text;
        public List<GameComponent> WinAnimations = new List<GameComponent>();
        public List<GameComponent> DimAnimations = new List<GameComponent>();
        public AbstractIntervalAction CountingAnimation;
        public double PrizePool;
        public double Multiplier;
        public double PrevValue;
        public double CurValue;
        public bool IsWin;
        public bool IsAfterWin;
        public long WinAmount;
        public int DoubloonCount;
    }

    /// <summary>A jackpot icon's entity on the reels, with the reel engine that shows it.</summary>
    public class JackpotEntity
    {
        public int EngineIndex;
        public Evtero.Entities.Entity Entity;
    }
}
