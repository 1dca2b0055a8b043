using System.Collections.Generic;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>The rooms of a bonus lobby that a spin opened.</summary>
    public class BonusLobbyInfo
    {
        public List<BonusGameInfo> bonusGameInfo;
    }

    /// <summary>A room of a bonus lobby: its id, the level it opens from and the player's progress towards it.</summary>
    public class BonusGameInfo
    {
        public int id;
        public int availableFromlevel;
        public int termToOpen;
        public int userProgress;
    }
}
