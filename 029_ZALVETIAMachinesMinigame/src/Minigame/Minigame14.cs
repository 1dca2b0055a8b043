/*
 * Defines the ordered rounds of two minigames as integer enums, and the start parameters for
 * minigame 14, which add level, bonus lobby and restore fields to the shared MinigameStartParams.
 */
using System.Collections.Generic;

using Slots.Common.Machines;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.Minigame
{
    /// <summary>
    /// This enum is declared in the parent namespace, not in MiniGame14, even though it shares this
    /// file.
    /// </summary>
    public enum MiniGame22Rounds
    {
        Intro = 0,
        Garden1 = 1,
        Garden2 = 2,
        Garden3 = 3,
        Garden4 = 4,
        End = 5
    }
}

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame14
{
    public enum MiniGame14Rounds
    {
        Arena = 0,
        Intro1 = 1,
        Round1 = 2,
        Intro2 = 3,
        Round2 = 4,
        Round3 = 5,
        End1 = 6,
        End2 = 7,
        End3 = 8
    }

    public class StartParams14 : MinigameStartParams
    {
        public int UserLevel { get; set; }
        public List<BonusGameInfo> BonusLobbyInfo { get; set; }
        public int RestoreSubGameId { get; set; }
    }
}
