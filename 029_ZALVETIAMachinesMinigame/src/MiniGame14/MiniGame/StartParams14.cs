/*
 * Extends MinigameStartParams with a user level, a restore sub-game id that starts at
 * int.MinValue, and a list of lobby bonus game infos.
 */
#region using3^
using System.Collections.Generic;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
#endregion 3$

namespace ZALVETIA.Machines.Minigame.MiniGame14.MiniGame
{
    public class StartParams14 : MinigameStartParams
    {
        #region fields/properties4^
        public int userLevel;

        public int restoreSubGameId = int.MinValue;

        public List<BonusGameInfo> bonusLobbyInfo;
        #endregion 4$
    }
}
